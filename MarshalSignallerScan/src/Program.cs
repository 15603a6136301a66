/*
 * Builds a signal definition and event database from the filter XML named by the first argument,
 * updates its filter from the database, then runs the pre-scan step.
 */
namespace Marshal.Signaller.Scan
{
    using System;

    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                // Without arguments, args[0] throws; the catch prints the message and sets exit
                // code 1.
                var filterXml = new FilterXML(args[0]);
                var definition = new SignalDefinition(filterXml.GetSignalDefinition());
                var eventDatabase = new EventDatabase(definition);
                filterXml.UpdateFilter(definition.filter, eventDatabase.NextFilter);
                eventDatabase.BeforeScanning();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
