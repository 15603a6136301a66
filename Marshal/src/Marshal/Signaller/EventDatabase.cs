/*
 * Keeps one event row in the signal database, found by the signal definition's name, and records
 * scan times, sent signals and the next filter value against that row. The constructor loads the
 * row by name. If that lookup fails and no row with the name exists, it inserts a row and keeps
 * the new ID. Each method opens a fresh IEvent on the definition's database for its one call.
 * BeforeSignalling stores the filter and then inserts the send record; AfterSignalling later
 * stores that signal's result by its ID.
 */
using System;
using signal.DB.IEvent;

namespace Marshal.Signaller
{
    public class EventDatabase 
    {
        private SignalDefinition _definition;
        private returnGetEventByName _evt = new returnGetEventByName();

        public string NextFilter { get { return _evt.NextFilter; } }

        public EventDatabase(SignalDefinition sd)
        {
            this._definition = sd;
            // These are the values used if a new row has to be created. NextFilter starts as the
            // filter fallback only when the definition gives a filter XPath; otherwise it starts
            // as null.
            this._evt = new returnGetEventByName() { ID = 0L, LastScan = null, Name = _definition.name, NextFilter = sd.filter.xpath != null ? sd.filter.fallback : null };
            try
            {
                // On success the stored row replaces these defaults, so its ID, LastScan and
                // NextFilter are used instead.
                _evt = new signal.DB.IEvent.IEvent(sd.database).GetEventByName(_evt.Name);
            }
            catch (Exception) {
                // Only a missing row leads to creating one; any other failure of the lookup, such as
                // a duplicate name or a query error, is passed on.
                if (new signal.DB.IEvent.IEvent(sd.database).ListEventByName(1, _evt.Name).Length != 0)
                    throw;
                // Only the ID comes back from the insert; the name and next filter stay as set
                // above.
                _evt.ID = new signal.DB.IEvent.IEvent(sd.database).NewEventNextFilter(_evt.Name, _evt.NextFilter);
            }
        }
        public void BeforeScanning()
        {
            _evt.LastScan = DateTime.Now;
            new signal.DB.IEvent.IEvent(_definition.database).SetEventLastScan(_evt.ID, _evt.LastScan);
        }
        public long BeforeSignalling(returnListSignalByNameIdentity signal, string filter)
        {
            SetNextFilter(filter);
            return new global::signal.DB.IEvent.IEvent(_definition.database).NewSignalSend(signal.Name, signal.Url, signal.Raised, signal.Identity, signal.State, _evt.ID);
        }
        public void AfterSignalling(returnListSignalByNameIdentity signal)
        {
            new global::signal.DB.IEvent.IEvent(_definition.database).SetSignalSent(signal.ID, signal.Result);
        }
        public void SetNextFilter(string filter)
        {
            // An empty filter is ignored, and while the ID is still 0 nothing is written to the
            // database.
            if (!string.IsNullOrEmpty(filter) && _evt.ID != 0L)
            {
                _evt.NextFilter = filter;
                new signal.DB.IEvent.IEvent(_definition.database).SetEventNextFilter(_evt.ID, _evt.NextFilter);
            }
        }
        public returnListSignalByNameIdentity LatestSignal(string identity)
        {
            var list = new signal.DB.IEvent.IEvent(_definition.database).ListSignalByNameIdentity(1, _definition.signal.name, identity);
            if (list.Length == 0)
            {
                // When no signal exists for this name and identity, an unstored record linked to
                // this event is returned, so callers can treat both cases the same way.
                return new signal.DB.IEvent.returnListSignalByNameIdentity() { Name = _definition.signal.name, Identity = identity, EventID=_evt.ID };
            }
            else return list[0];
        }
    }
}
