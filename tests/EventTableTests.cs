/*
 * Runs IEvent against a live database reached through Helpers.ConnectionString. xUnit creates a
 * new instance of this class for each test, so each test has its own IEvent and a unique event
 * name, and name lookups only see rows that test made. The tests cover the create, read, update,
 * list and delete round trip, the null checks, the one-row checks with their messages and a closed
 * connection after a failure, and the row limits of the List calls.
 */
using System;
using System.Data;
using System.Linq;
using signal.DB.IEvent;
using Xunit;

namespace Marshal.Tests
{
    /// <summary>IEvent's calls on the event and signal tables (L3), and the checks they make.</summary>
    public class EventTableTests
    {
        readonly IEvent db = new IEvent(Helpers.ConnectionString);
        /// <summary>
        /// A Guid in "N" format keeps names unique across runs.
        /// </summary>
        readonly string name = "table-" + Guid.NewGuid().ToString("N");
        static readonly DateTime Raised = new DateTime(2024, 3, 4, 5, 6, 7);

        [Fact]
        public void EventsAndSignalsAreCreatedReadUpdatedListedAndDeleted()
        {
            var eventId = db.NewEvent(name);
            // A new event has no NextFilter and no LastScan until SetEvent sets them.
            var created = db.GetEvent(eventId);
            Assert.Equal(name, created.Name);
            Assert.Null(created.NextFilter);
            Assert.Null(created.LastScan);
            // SetEvent returns the number of rows it updated.
            Assert.Equal(1, db.SetEvent(eventId, name, "f1", Raised));
            Assert.Equal("f1", db.GetEvent(eventId).NextFilter);
            Assert.Equal(Raised, db.GetEvent(eventId).LastScan);
            db.SetEventNextFilter(eventId, "f2");
            // Passing null stores null, as the read by name below shows.
            db.SetEventLastScan(eventId, null);
            var byName = db.GetEventByName(name);
            Assert.Equal(eventId, byName.ID);
            Assert.Equal("f2", byName.NextFilter);
            Assert.Null(byName.LastScan);
            Assert.Contains(db.ListEvent(null), e => e.ID == eventId);
            // NewEventNextFilter creates an event with its NextFilter already set.
            Assert.Equal("f3", db.GetEvent(db.NewEventNextFilter(name + "b", "f3")).NextFilter);

            // NewSignal leaves Result and State null; NewSignalSend also sets State, here to
            // "new".
            var signalId = db.NewSignal("s", "http://localhost/a", Raised, "id1", eventId);
            var sendId = db.NewSignalSend("s", "http://localhost/b", Raised, "id1", "new", eventId);
            var signal = db.GetSignal(signalId);
            Assert.Equal(new object[] { "s", "http://localhost/a", Raised, null, "id1", null, eventId },
                new object[] { signal.Name, signal.Url, signal.Raised, signal.Result, signal.Identity, signal.State, signal.EventID });
            Assert.Equal("new", db.GetSignal(sendId).State);
            db.SetSignalSent(sendId, "OK");
            db.SetSignal(signalId, "s", "http://localhost/c", Raised, "done", "id1", "old", eventId);
            Assert.Equal("done", db.GetSignal(signalId).Result);
            Assert.Equal("http://localhost/c", db.GetSignal(signalId).Url);
            // Both signals share name s and identity id1, and they come back in descending ID
            // order, so the later send is listed first.
            Assert.Equal(new[] { sendId, signalId }, db.ListSignalByNameIdentity(null, "s", "id1").Where(s => s.EventID == eventId).Select(s => s.ID));
            Assert.Equal("OK", db.ListSignalByEvent(null, eventId).Single(s => s.ID == sendId).Result);
            Assert.Contains(db.ListSignal(null), s => s.ID == signalId);

            // The signals are removed before their event; afterwards no event with this name is
            // listed.
            db.DeleteSignal(signalId);
            db.DeleteSignal(sendId);
            Assert.Equal(1, db.DeleteEvent(eventId));
            Assert.Empty(db.ListEventByName(null, name));
        }

        [Fact]
        public void NullNamesAreRefused()
        {
            var eventId = db.NewEvent(name);
            // Each null check throws before anything is written: the last assert shows the failed
            // signal calls created no signal for the event.
            Assert.Equal("Name must not be null!", Assert.Throws<Exception>(() => db.NewEvent(null)).Message);
            Assert.Equal("Name must not be null!", Assert.Throws<Exception>(() => db.NewEventNextFilter(null, "f")).Message);
            Assert.Equal("Name must not be null!", Assert.Throws<Exception>(() => db.SetEvent(eventId, null, null, null)).Message);
            Assert.Equal("Name must not be null!", Assert.Throws<Exception>(() => db.GetEventByName(null)).Message);
            Assert.Equal("Url must not be null!", Assert.Throws<Exception>(() => db.NewSignal("s", null, Raised, "i", eventId)).Message);
            Assert.Equal("Identity must not be null!", Assert.Throws<Exception>(() => db.NewSignalSend("s", "u", Raised, null, null, eventId)).Message);
            Assert.Empty(db.ListSignalByEvent(null, eventId));
        }

        /// <summary>The call fails with the message and leaves the connection it opened closed.</summary>
        void Fails(string message, Action call)
        {
            Assert.Equal(message, Assert.Throws<Exception>(call).Message);
            // The connection must be closed again even though the call threw.
            Assert.Equal(ConnectionState.Closed, db.DbConnection.State);
        }

        [Fact]
        public void CallsOnOneRowFailUnlessExactlyOneRowIsFound()
        {
            // An ID 1000000 above a freshly made one is used as an ID with no row.
            var unknown = db.NewEvent(name) + 1000000;
            Fails("Operation selected no rows!", () => db.GetEvent(unknown));
            Fails("Operation selected no rows!", () => db.GetSignal(unknown));
            Fails("Delete resulted in 0 objects being deleted!", () => db.DeleteEvent(unknown));
            Fails("Delete resulted in 0 objects being deleted!", () => db.DeleteSignal(unknown));
            Fails("Update resulted in 0 objects being updated!", () => db.SetEvent(unknown, name, null, null));
            Fails("Update resulted in 0 objects being updated!", () => db.SetEventNextFilter(unknown, "f"));
            Fails("Update resulted in 0 objects being updated!", () => db.SetSignalSent(unknown, "OK"));

            db.NewEvent(name);
            // GetEventByName needs exactly one row. With two events of this name (the ones made
            // above) and with none, it throws the same message.
            Assert.Equal("Scalar operation did not return one row!", Assert.Throws<Exception>(() => db.GetEventByName(name)).Message);
            Assert.Equal("Scalar operation did not return one row!", Assert.Throws<Exception>(() => db.GetEventByName(name + "-none")).Message);
        }

        [Fact]
        public void ListsKeepToTheirRowLimit()
        {
            var eventId = db.NewEvent(name);
            db.NewEvent(name);
            db.NewEvent(name);
            var signals = Enumerable.Range(0, 3).Select(i => db.NewSignal("s", "u", Raised, name, eventId)).ToList();

            // A limit of 0 or below returns every row, 3 here; a positive limit caps the count.
            Assert.Single(db.ListEventByName(1, name));
            Assert.Equal(3, db.ListEventByName(0, name).Length);
            Assert.Equal(3, db.ListEventByName(-1, name).Length);
            Assert.Equal(2, db.ListEvent(2).Length);
            Assert.Equal(2, db.ListSignalByEvent(2, eventId).Length);
            Assert.Single(db.ListSignal(1));
            // With a limit of 1 the signal returned is the one with the highest ID, so this list
            // is newest first.
            Assert.Equal(signals.Max(), db.ListSignalByNameIdentity(1, "s", name).Single().ID);
        }
    }
}
