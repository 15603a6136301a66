namespace Marshal.Signaller.Example
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Example: passes an event list through a signal definition and records a signal for each
    /// event. Started as: SignallerExample definition.xml events.xml
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            // The definition's database attribute is the ODBC connection string; it comes from
            // MARSHAL_ODBC here, so the example runs against the database the tests use.
            var definitionXml = new XmlDocument();
            definitionXml.Load(args[0]);
            definitionXml.DocumentElement.SetAttribute("database", Environment.GetEnvironmentVariable("MARSHAL_ODBC")
                ?? "Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=marshal;Uid=marshal;Pwd=marshal;");
            var definitionFile = Path.GetTempFileName();
            definitionXml.Save(definitionFile);

            var definition = new SignalDefinition(definitionFile);
            var events = new EventDatabase(definition);
            Console.WriteLine("Event {0}, next filter {1}", definition, events.NextFilter);
            EventListXML.Process(args[1], definition, delegate (EventListXML.EventXML ev)
            {
                var signal = events.LatestSignal(ev.Identity);
                Console.WriteLine("Identity {0}: latest signal {1}", ev.Identity, signal.ID == 0 ? "none" : signal.ID + " " + signal.Result);
                // The signaller sets what the signal is sent with before it is stored.
                signal.Url = definition.signal.url;
                signal.Raised = DateTime.Now;
                signal.State = ev.State;
                signal.ID = events.BeforeSignalling(signal, ev.filter);
                signal.Result = "sent";
                events.AfterSignalling(signal);
                Console.WriteLine("  stored signal {0}: {1} {2} state={3} result={4} params: {5}; next filter {6}",
                    signal.ID, signal.Name, signal.Url, signal.State, signal.Result,
                    string.Join(", ", ev.Params.Select(p => p.Key + "=" + p.Value)), events.NextFilter);
            });
            File.Delete(definitionFile);
        }
    }
}
