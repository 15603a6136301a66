/*
 * Uses the library types in-process. SignalDefinition reads the same definition file as the Scan
 * tests, EventListXML.Process walks an events document, and EventDatabase keeps signal rows and
 * the next filter in the test database. Constructing an EventDatabase is enough for the event row
 * to exist, since the tests read its ID right afterwards. Each test uses a fresh event name so
 * rows in the shared tables don't overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Marshal.Signaller;
using signal.DB.IEvent;
using Xunit;

namespace Marshal.Tests
{
    /// <summary>Reading events (L1) and the signal bookkeeping of EventDatabase (L2).</summary>
    public class SignallerTests
    {
        [Fact]
        public void EventListCallsBackOncePerMatchedNodeInDocumentOrder()
        {
            var dir = Helpers.TempDir();
            var definition = new SignalDefinition(ScanTests.Definition(dir, "orders"));
            // The other element doesn't match //e:order and gets no callback; the orders only
            // match if the definition's prefix e resolves to this document's default namespace.
            // The second order has no customer, so that parameter falls back to unknown.
            var events = Helpers.Write(Path.Combine(dir, "events.xml"),
                "<orders xmlns='urn:orders'>" +
                "<order id='1' changed='2024-01-02'><status>new</status><customer>Ann</customer></order>" +
                "<other id='9'/>" +
                "<order id='2' changed='2024-01-03'><status>paid</status></order></orders>");
            var seen = new List<string>();

            EventListXML.Process(events, definition, ev => seen.Add(string.Join("|", ev.Identity, ev.State, ev.filter,
                string.Join(",", ev.Params.Select(p => p.Key + "=" + p.Value)))));

            Assert.Equal(new[]
            {
                "1|new|2024-01-02|customer=Ann,kind=order",
                "2|paid|2024-01-03|customer=unknown,kind=order"
            }, seen);
        }

        [Fact]
        public void SignalsAreStoredAndTheLatestIsFoundAgain()
        {
            var name = "signal-" + Guid.NewGuid().ToString("N");
            var definition = new SignalDefinition(ScanTests.Definition(Helpers.TempDir(), name));
            var events = new EventDatabase(definition);
            var db = new IEvent(Helpers.ConnectionString);
            var eventId = db.GetEventByName(name).ID;

            // With no signal stored, LatestSignal still returns a record: ID 0, the event's ID,
            // and the signal name taken from the definition.
            var blank = events.LatestSignal(name);
            Assert.Equal(0L, blank.ID);
            Assert.Equal(eventId, blank.EventID);
            Assert.Equal("orderChanged", blank.Name);

            var first = Signal(events, blank, "2024-01-02", "OK");
            // BeforeSignalling stores its filter argument as the event's next filter, both in the
            // database row and on the EventDatabase object.
            Assert.Equal("2024-01-02", db.GetEvent(eventId).NextFilter);
            Assert.Equal("2024-01-02", events.NextFilter);
            var second = Signal(events, events.LatestSignal(name), "2024-01-03", "failed");

            var latest = events.LatestSignal(name);
            // The latest record is the second one stored, whose ID is larger than the first's, and
            // the first row keeps its own result.
            Assert.Equal(second, latest.ID);
            Assert.True(second > first);
            Assert.Equal("failed", latest.Result);
            Assert.Equal("new", latest.State);
            Assert.Equal("http://localhost/hook", latest.Url);
            Assert.Equal("OK", db.GetSignal(first).Result);
            // A name with no signals gives a blank record again, with ID 0.
            Assert.Equal(0L, events.LatestSignal(name + "-2").ID);
        }

        /// <summary>
        /// Fills in what a sender would set, then calls BeforeSignalling, which returns the new
        /// row's ID. Only afterwards are the result and that ID set on the record passed to
        /// AfterSignalling.
        /// </summary>
        static long Signal(EventDatabase events, returnListSignalByNameIdentity signal, string filter, string result)
        {
            signal.Url = "http://localhost/hook";
            signal.Raised = DateTime.Now;
            signal.State = "new";
            signal.ID = events.BeforeSignalling(signal, filter);
            signal.Result = result;
            events.AfterSignalling(signal);
            return signal.ID;
        }

        [Fact]
        public void AnEmptyNextFilterIsIgnored()
        {
            var name = "signal-" + Guid.NewGuid().ToString("N");
            var events = new EventDatabase(new SignalDefinition(ScanTests.Definition(Helpers.TempDir(), name)));
            events.SetNextFilter("2024-02-02");

            // Neither an empty string nor null replaces the stored next filter, either on the
            // object or in the row.
            events.SetNextFilter("");
            events.SetNextFilter(null);

            Assert.Equal("2024-02-02", events.NextFilter);
            Assert.Equal("2024-02-02", new IEvent(Helpers.ConnectionString).GetEventByName(name).NextFilter);
        }
    }
}
