/*
 * Runs the built Scan program through Helpers.Start against a filter file that names a signal
 * definition. It then checks the rewritten filter file and the event row in the test database.
 * Each test uses its own temp folder and a GUID-based event name, so rows left in the shared
 * tables by other runs don't disturb the checks. The tests cover the first scan, both ways the
 * program exits with code 1, and a rescan after the stored next filter was changed directly in the
 * database.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using signal.DB.IEvent;
using Xunit;

namespace Marshal.Tests
{
    /// <summary>The Scan program (S1), started as its users start it.</summary>
    public class ScanTests
    {
        /// <summary>A signal definition whose filter writes "Since" (fallback 2020-01-01) and two filter parameters.</summary>
        public static string Definition(string dir, string name)
        {
            // The database attribute points at the same test database the tests query, so the rows
            // the program writes can be read back here. Identity comes from @id, state from
            // e:status, and the signal has one XPath parameter with a fallback and one constant.
            return Helpers.Write(Path.Combine(dir, "definition.xml"),
                "<event name='" + name + "' xpath='//e:order' prefix='e' database='" + Helpers.ConnectionString + "'>" +
                "<filter name='Since' xpath='@changed' fallback='2020-01-01'>" +
                "<parameter name='Batch' value='100'/><parameter name='Region' fallback='north'/></filter>" +
                "<identity name='id' xpath='@id'/><state name='state' xpath='e:status'/>" +
                "<signal name='orderChanged' url='http://localhost/hook'>" +
                "<parameter name='customer' xpath='e:customer' fallback='unknown'/><parameter name='kind' value='order'/></signal>" +
                "</event>");
        }

        /// <summary>
        /// The file the program is started with: SignalDefinition points at the definition, and
        /// Batch is set to 5 so a test can see that the definition's value replaces it.
        /// </summary>
        static string FilterFile(string dir, string definition)
        {
            return Helpers.Write(Path.Combine(dir, "filter.xml"),
                "<Filter><Parameter Key='SignalDefinition' Value='" + definition + "'/><Parameter Key='Batch' Value='5'/></Filter>");
        }

        static string Parameter(string filterFile, string key)
        {
            // Single throws if the key is absent or repeated, so each check also proves the
            // program left exactly one Parameter with that key.
            return XDocument.Load(filterFile).Root.Elements("Parameter").Single(p => (string)p.Attribute("Key") == key).Attribute("Value").Value;
        }

        [Fact]
        public void ScanWritesTheNextFilterAndStampsTheEvent()
        {
            var dir = Helpers.TempDir();
            var name = "scan-" + Guid.NewGuid().ToString("N");
            var filter = FilterFile(dir, Definition(dir, name));

            var result = Helpers.Start("Marshal.Signaller.Scan.exe", filter);

            Assert.Equal(0, result.Item1);
            // No event existed before, so Since takes the filter's fallback. Batch becomes 100
            // from the definition, replacing the 5 the file held. Region has no value and takes
            // its fallback.
            Assert.Equal("2020-01-01", Parameter(filter, "Since"));
            Assert.Equal("100", Parameter(filter, "Batch"));
            Assert.Equal("north", Parameter(filter, "Region"));
            // The scan also created the event row named after the definition, with the same next
            // filter and a LastScan within the last minute.
            var evt = new IEvent(Helpers.ConnectionString).GetEventByName(name);
            Assert.Equal("2020-01-01", evt.NextFilter);
            Assert.InRange(evt.LastScan.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void ScanEndsWithExitCode1WithoutArgumentOrDefinition()
        {
            // Started with no argument at all, the program ends with code 1.
            Assert.Equal(1, Helpers.Start("Marshal.Signaller.Scan.exe").Item1);

            var dir = Helpers.TempDir();
            // With a filter file whose definition path doesn't exist, the exit code is 1 and
            // standard error carries the message checked below.
            var result = Helpers.Start("Marshal.Signaller.Scan.exe", FilterFile(dir, Path.Combine(dir, "missing.xml")));
            Assert.Equal(1, result.Item1);
            Assert.Contains("Signal definition missing!", result.Item2);
        }

        [Fact]
        public void EventFoundAgainKeepsItsStoredNextFilter()
        {
            var dir = Helpers.TempDir();
            var name = "scan-" + Guid.NewGuid().ToString("N");
            var filter = FilterFile(dir, Definition(dir, name));
            Assert.Equal(0, Helpers.Start("Marshal.Signaller.Scan.exe", filter).Item1);
            var db = new IEvent(Helpers.ConnectionString);
            // Change the stored next filter directly in the row; the second scan must take Since
            // from this value rather than from the fallback.
            db.SetEventNextFilter(db.GetEventByName(name).ID, "2024-05-05");

            Assert.Equal(0, Helpers.Start("Marshal.Signaller.Scan.exe", filter).Item1);

            Assert.Equal("2024-05-05", Parameter(filter, "Since"));
            // The existing event is reused rather than added again: there is still exactly one row
            // with that name.
            Assert.Single(db.ListEventByName(null, name));
        }
    }
}
