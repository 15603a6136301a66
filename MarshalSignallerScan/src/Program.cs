namespace Marshal.Signaller.Scan
{
    using System;

    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                // With no argument, args[0] throws and the catch below sets exit code 1.
                var filterXml = new FilterXML(args[0]);
                var signaller = new SignalDefinition(filterXml.GetSignalDefinition());
                var nextFilter = new EventDatabase(signaller);
                // The next search start is written to the file before any events are scanned.
                filterXml.UpdateFilter(signaller.filter, nextFilter.NextFilter);
                nextFilter.BeforeScanning();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
