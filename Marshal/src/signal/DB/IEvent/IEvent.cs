/*
 * Reads and writes an event table and a signal table over ODBC; each signal row points to an event
 * through c_r_Event. Every public method follows the same path: DBConnect opens the shared
 * connection if it is closed, and DBCreateCommand builds a command tied to the optional
 * transaction. The SQL then runs with positional ? parameters, the reader and command are
 * disposed, and DBClose closes the connection only when DBConnect opened it. The SQL text is
 * chosen by the driver name prefix (myodbc, sqlsrv or psql) for row limits and for reading back
 * generated keys. Null and row-count checks raise System.Exception, and most of those checks run
 * after the statement has executed.
 */
namespace signal.DB.IEvent {
    
    
    /// <summary>
    /// An instance holds one connection, one optional transaction and one open/close flag, and
    /// every method uses all three. Run one operation at a time on an instance, because each call
    /// overwrites the flag. The class closes a connection it opened but never disposes the
    /// connection or the transaction; the caller keeps them.
    /// </summary>
    public class IEvent {
        
        /// <summary>
        /// Each DBConnect sets this to true when it found the connection not open. DBClose then
        /// closes only a connection that this call opened. A caller that opens the connection
        /// beforehand keeps it open across many calls, and a transaction needs this because it
        /// lives on an open connection.
        /// </summary>
        private bool _odbcCloseAfterUse;
        
        /// <summary>
        /// The parameterless constructor leaves this null. Assign DbConnection before calling any
        /// database method, because DBConnect reads its State at once.
        /// </summary>
        private System.Data.Odbc.OdbcConnection _dbConnection;
        
        /// <summary>
        /// When this is null, commands run without an explicit transaction. When it is set, every
        /// command is enlisted, including the follow-up LAST_INSERT_ID query in the insert methods.
        /// </summary>
        private System.Data.Odbc.OdbcTransaction _dbTransaction;
        
        private string _tempDir = ".";
        
        public string TempDir {
            get {
                return this._tempDir;
            }
            set {
                this._tempDir = value;
            }
        }
        
        /// <summary>
        /// This can be replaced between calls. DBConnect works out the close flag again on every
        /// call, so a new connection is opened and closed by the same rules.
        /// </summary>
        public System.Data.Odbc.OdbcConnection DbConnection {
            get {
                return this._dbConnection;
            }
            set {
                this._dbConnection = value;
            }
        }
        
        public System.Data.Odbc.OdbcTransaction DbTransaction {
            get {
                return this._dbTransaction;
            }
            set {
                this._dbTransaction = value;
            }
        }
        
        /// <summary>
        /// Leaves the connection null. Set DbConnection, and optionally DbTransaction, before any
        /// database call.
        /// </summary>
        public IEvent() : 
                this(((System.Data.Odbc.OdbcConnection)(null))) {
        }
        
        /// <summary>
        /// The connection is created closed. Each operation therefore opens it in DBConnect and
        /// closes it again in DBClose.
        /// </summary>
        public IEvent(string connectionString) : 
                this(new System.Data.Odbc.OdbcConnection(connectionString)) {
        }
        
        public IEvent(System.Data.Odbc.OdbcConnection dbConnection) {
            this._dbConnection = dbConnection;
        }
        
        /// <summary>
        /// An ODBC command's transaction must belong to its connection, so this connection is
        /// normally already open. DBConnect then sees State Open and leaves closing to the caller.
        /// </summary>
        public IEvent(System.Data.Odbc.OdbcConnection dbConnection, System.Data.Odbc.OdbcTransaction dbTransaction) : 
                this(dbConnection) {
            this._dbTransaction = dbTransaction;
        }
        
        /// <summary>
        /// Opens the connection on demand and records in _odbcCloseAfterUse whether it did. Call it
        /// first in every operation, and pair it with exactly one DBClose on each normal exit path.
        /// </summary>
        protected void DBConnect() {
            // The assignment inside the condition stores the check in the flag. A Closed
            // connection gives true, so it is opened here and closed later by DBClose. An Open
            // connection gives false, and nothing is opened or closed.
            if ((this._odbcCloseAfterUse = (this._dbConnection.State != System.Data.ConnectionState.Open))) {
                this._dbConnection.Open();
                // All SQL in this class quotes identifiers with double quotes, and MySQL treats
                // those as string literals unless ANSI mode is on. The session setting is applied
                // only when this call opens the connection. A connection the caller opened must
                // already have that mode set.
                if (this._dbConnection.Driver.ToLower().StartsWith("myodbc")) {
                    System.Data.Odbc.OdbcCommand c = this._dbConnection.CreateCommand();
                    if ((this._dbTransaction != null)) {
                        c.Transaction = this._dbTransaction;
                    }
                    c.CommandText = "SET sql_mode = \'ANSI\'";
                    c.ExecuteNonQuery();
                    c.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Closes only what the latest DBConnect opened. If an exception skips this call, a
        /// connection opened by DBConnect stays open.
        /// </summary>
        protected void DBClose() {
            if (this._odbcCloseAfterUse) {
                this._dbConnection.Close();
            }
        }
        
        /// <summary>
        /// Every command shares the instance's connection and gets its transaction when one is set.
        /// This keeps all statements of one operation inside the caller's unit of work.
        /// </summary>
        protected System.Data.Odbc.OdbcCommand DBCreateCommand() {
            System.Data.Odbc.OdbcCommand c = this._dbConnection.CreateCommand();
            if ((this._dbTransaction != null)) {
                c.Transaction = this._dbTransaction;
            }
            return c;
        }
        
        /// <summary>
        /// Inserts one event with only a name and returns its generated c_id. Other columns receive
        /// whatever defaults the table defines. A null Name throws before anything is inserted.
        /// </summary>
        public long NewEvent(string Name) {
            long rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "INSERT INTO \"t_signal_u_Event\"(\"c_u_Name\") VALUES(?)";
            // SQL Server returns the new key from a SELECT in the same batch. SCOPE_IDENTITY
            // yields a decimal, and the convert to bigint makes the reader report a type that the
            // long/int branch below can read.
            if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                cmd.CommandText = (cmd.CommandText + " SELECT convert(bigint,SCOPE_IDENTITY())");
            }
            else if (this._dbConnection.Driver.ToLower().StartsWith("psql")) {
                // The PostgreSQL variant appends lastval(), which returns the value most recently
                // taken from a sequence in this session, so it reflects the serial key of this
                // insert.
                cmd.CommandText = (cmd.CommandText + "; SELECT lastval();");
            }
            // The check comes after DBConnect, so the command is disposed and DBClose is called
            // before throwing. Without that, a connection opened by this call would stay open.
            if ((Name == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Name must not be null!");
            }
            // ODBC binds parameters by position, not by name. The order of Parameters.Add calls
            // must match the order of ? marks in CommandText; the names only serve as keys for the
            // indexer below.
            cmd.Parameters.Add("c_u_Name", System.Data.Odbc.OdbcType.NVarChar, 100);
            cmd.Parameters["c_u_Name"].Value = Name;
            // ExecuteReader is used instead of ExecuteNonQuery because the sqlsrv and psql batches
            // return the new key as a result row.
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            // For the myodbc driver the insert returns no row. Its reader is closed and
            // LAST_INSERT_ID runs on the same connection, which still holds the key of this
            // insert.
            if (this._dbConnection.Driver.ToLower().StartsWith("myodbc")) {
                dr.Close();
                cmd.Dispose();
                // The replacement command is built by hand, so the transaction is attached here
                // just as DBCreateCommand would do. Without the transaction the query would run
                // outside the caller's transaction.
                cmd = this._dbConnection.CreateCommand();
                if ((this._dbTransaction != null)) {
                    cmd.Transaction = this._dbTransaction;
                }
                cmd.CommandText = "SELECT LAST_INSERT_ID()";
                dr = cmd.ExecuteReader();
            }
            // Only the first column of the first row is read. The return value of Read is not
            // checked.
            dr.Read();
            // The key column may arrive as Int64 or Int32 depending on driver and column type, and
            // both are widened to long. For example, an int identity of 42 gives GetFieldType
            // Int32, so GetInt32 returns 42. A NULL maps to 0, which the check below turns into an
            // exception.
            rv = (dr.IsDBNull(0) ? 0 : (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0)));
            dr.Close();
            dr.Dispose();
            cmd.Dispose();
            this.DBClose();
            // Zero is treated as "no key came back". The exception is raised only after the
            // reader, the command and a connection opened here have been closed.
            if ((rv == 0)) {
                throw new System.Exception("Insert operation failed!");
            }
            return rv;
        }
        
        /// <summary>
        /// Deletes the event row with the given c_id and returns 1 on success. An ID that does not
        /// exist gives 0 affected rows and the message "Delete resulted in 0 objects being
        /// deleted!". The statement has already run when this check throws.
        /// </summary>
        public int DeleteEvent(long ID) {
            int rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "delete from \"t_signal_u_Event\" where \"c_id\" = ?";
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            rv = cmd.ExecuteNonQuery();
            cmd.Dispose();
            this.DBClose();
            if ((rv != 1)) {
                throw new System.Exception(("Delete resulted in " + (rv.ToString() + " objects being deleted!")));
            }
            return rv;
        }
        
        /// <summary>
        /// Fetches one event by c_id into a new returnGetEvent. ID and Name must not be NULL;
        /// NextFilter and LastScan may be NULL.
        /// </summary>
        public returnGetEvent GetEvent(long ID) {
            returnGetEvent rv = new returnGetEvent();
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "select \"c_id\",\"c_u_Name\",\"c_u_NextFilter\",\"c_u_LastScan\" from \"t_signal_u_Event\" where \"c_id" +
                "\"= ?";
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            int cnt = 0;
            // Every returned row overwrites the same rv fields, and cnt counts the rows for the
            // check after the loop.
            while (dr.Read()) {
                cnt = (cnt + 1);
                if (dr.IsDBNull(0)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'ID\'");
                }
                else {
                    rv.ID = (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0));
                }
                if (dr.IsDBNull(1)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Name\'");
                }
                else {
                    rv.Name = dr.GetString(1);
                }
                if (dr.IsDBNull(2)) {
                    rv.NextFilter = null;
                }
                else {
                    rv.NextFilter = dr.GetString(2);
                }
                if (dr.IsDBNull(3)) {
                    // A NULL column becomes an empty Nullable<DateTime>, so HasValue is false.
                    rv.LastScan = new System.Nullable<System.DateTime>();
                }
                else {
                    rv.LastScan = new System.Nullable<System.DateTime>(dr.GetDateTime(3));
                }
            }
            dr.Close();
            dr.Dispose();
            cmd.Dispose();
            this.DBClose();
            // Fails for zero rows and for more than one row alike. The reader, the command and a
            // connection opened here are already closed at this point.
            if ((cnt != 1)) {
                throw new System.Exception("Operation selected no rows!");
            }
            return rv;
        }
        
        /// <summary>
        /// Overwrites Name, NextFilter and LastScan together. Passing null for NextFilter or
        /// LastScan writes SQL NULL; it does not keep the old value. To change one column only, use
        /// SetEventNextFilter or SetEventLastScan.
        /// </summary>
        public int SetEvent(long ID, string Name, string NextFilter, System.Nullable<System.DateTime> LastScan) {
            int rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "update \"t_signal_u_Event\" set \"c_u_Name\"=?,\"c_u_NextFilter\"=?,\"c_u_LastScan\"=? whe" +
                "re \"c_id\" = ?";
            if ((Name == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Name must not be null!");
            }
            cmd.Parameters.Add("c_u_Name", System.Data.Odbc.OdbcType.NVarChar, 100);
            cmd.Parameters["c_u_Name"].Value = Name;
            cmd.Parameters.Add("c_u_NextFilter", System.Data.Odbc.OdbcType.NVarChar, 255);
            // DBNull.Value is the value that sends SQL NULL through a parameter, so a C# null is
            // replaced by it.
            cmd.Parameters["c_u_NextFilter"].Value = ((NextFilter == null) ? ((object)(System.DBNull.Value)) : NextFilter);
            cmd.Parameters.Add("c_u_LastScan", System.Data.Odbc.OdbcType.DateTime);
            // Boxing a Nullable<DateTime> that has a value boxes the DateTime itself. The
            // parameter therefore gets a plain DateTime, and an empty Nullable becomes DBNull.
            cmd.Parameters["c_u_LastScan"].Value = (LastScan.HasValue ? ((object)(LastScan)) : System.DBNull.Value);
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            // Returns the number of rows the update changed. Anything other than 1 throws after
            // the update has run. Inside a caller's transaction, the caller decides whether to
            // roll back.
            rv = cmd.ExecuteNonQuery();
            cmd.Dispose();
            this.DBClose();
            if ((rv != 1)) {
                throw new System.Exception(("Update resulted in " + (rv.ToString() + " objects being updated!")));
            }
            return rv;
        }
        
        /// <summary>
        /// Lists events. A null or non-positive maxRowsToReturn means no limit. There is no ORDER
        /// BY, so which rows a limit keeps depends on the database.
        /// </summary>
        public returnListEvent[] ListEvent(System.Nullable<System.Int32> maxRowsToReturn) {
            returnListEvent[] rv = null;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            // With maxRowsToReturn = 5, sqlsrv gets "SELECT TOP 5 ..." and every other driver gets
            // "... LIMIT 5". With 0 or null the unlimited query below is used. The value is an
            // int, so only digits reach the SQL text.
            if ((maxRowsToReturn.HasValue && (maxRowsToReturn.Value > 0))) {
                if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                    cmd.CommandText = (("SELECT TOP " + (maxRowsToReturn.Value + " \"c_id\", \"c_u_Name\", \"c_u_NextFilter\", \"c_u_LastScan\"" +
                        " FROM \"t_signal_u_Event\"")));
                }
                else {
                    cmd.CommandText = (("SELECT \"c_id\", \"c_u_Name\", \"c_u_NextFilter\", \"c_u_LastScan\" FROM \"t_signal_u_Event\" LI" +
                        "MIT " + maxRowsToReturn.Value));
                }
            }
            else {
                cmd.CommandText = "SELECT \"c_id\", \"c_u_Name\", \"c_u_NextFilter\", \"c_u_LastScan\" FROM \"t_signal_u_Event\"";
            }
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            System.Collections.Generic.List<returnListEvent> _result = new System.Collections.Generic.List<returnListEvent>();
            // Each row becomes a new returnListEvent. A NULL in c_id or c_u_Name throws while the
            // row is being read.
            while (dr.Read()) {
                returnListEvent _rowresult = new returnListEvent();
                if (dr.IsDBNull(0)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'ID\'");
                }
                else {
                    _rowresult.ID = (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0));
                }
                if (dr.IsDBNull(1)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Name\'");
                }
                else {
                    _rowresult.Name = dr.GetString(1);
                }
                if (dr.IsDBNull(2)) {
                    _rowresult.NextFilter = null;
                }
                else {
                    _rowresult.NextFilter = dr.GetString(2);
                }
                if (dr.IsDBNull(3)) {
                    _rowresult.LastScan = new System.Nullable<System.DateTime>();
                }
                else {
                    _rowresult.LastScan = new System.Nullable<System.DateTime>(dr.GetDateTime(3));
                }
                _result.Add(_rowresult);
            }
            dr.Close();
            dr.Dispose();
            // With no matching rows the result is an empty array, not null.
            rv = _result.ToArray();
            cmd.Dispose();
            this.DBClose();
            return rv;
        }
        
        /// <summary>
        /// Lists events whose name equals Name, with the same limit rules as ListEvent.
        /// GetEventByName relies on this to detect duplicates.
        /// </summary>
        public returnListEventByName[] ListEventByName(System.Nullable<System.Int32> maxRowsToReturn, string Name) {
            returnListEventByName[] rv = null;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            if ((maxRowsToReturn.HasValue && (maxRowsToReturn.Value > 0))) {
                if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                    cmd.CommandText = (("SELECT TOP " + (maxRowsToReturn.Value + (" \"c_id\", \"c_u_Name\", \"c_u_NextFilter\", \"c_u_Las" +
                        "tScan\" FROM \"t_signal_u_Event\" WHERE \"c_u_Name\"=?"))));
                }
                else {
                    cmd.CommandText = (("SELECT \"c_id\", \"c_u_Name\", \"c_u_NextFilter\", \"c_u_LastScan\" FROM \"t_signal_u_Event" +
                        "\" WHERE \"c_u_Name\"=? LIMIT " + maxRowsToReturn.Value));
                }
            }
            else {
                cmd.CommandText = "SELECT \"c_id\", \"c_u_Name\", \"c_u_NextFilter\", \"c_u_LastScan\" FROM \"t_signal_u_Event" +
                    "\" WHERE \"c_u_Name\"=?";
            }
            // The parameter name is only a key for the indexer. Binding is by the single ? mark in
            // the WHERE clause.
            cmd.Parameters.Add("1_Name", System.Data.Odbc.OdbcType.NVarChar);
            // A null Name binds SQL NULL. Under standard SQL, "c_u_Name = NULL" is never true, so
            // no rows come back.
            cmd.Parameters["1_Name"].Value = ((Name == null) ? ((object)(System.DBNull.Value)) : Name);
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            System.Collections.Generic.List<returnListEventByName> _result = new System.Collections.Generic.List<returnListEventByName>();
            while (dr.Read()) {
                returnListEventByName _rowresult = new returnListEventByName();
                if (dr.IsDBNull(0)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'ID\'");
                }
                else {
                    _rowresult.ID = (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0));
                }
                if (dr.IsDBNull(1)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Name\'");
                }
                else {
                    _rowresult.Name = dr.GetString(1);
                }
                if (dr.IsDBNull(2)) {
                    _rowresult.NextFilter = null;
                }
                else {
                    _rowresult.NextFilter = dr.GetString(2);
                }
                if (dr.IsDBNull(3)) {
                    _rowresult.LastScan = new System.Nullable<System.DateTime>();
                }
                else {
                    _rowresult.LastScan = new System.Nullable<System.DateTime>(dr.GetDateTime(3));
                }
                _result.Add(_rowresult);
            }
            dr.Close();
            dr.Dispose();
            rv = _result.ToArray();
            cmd.Dispose();
            this.DBClose();
            return rv;
        }
        
        /// <summary>
        /// Inserts a signal linked to EventID and returns its generated c_id. The key is read back
        /// the same way as in NewEvent. Result and State are not in the column list, so they get
        /// the table defaults.
        /// </summary>
        public long NewSignal(string Name, string Url, System.DateTime Raised, string Identity, long EventID) {
            long rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "INSERT INTO \"t_signal_u_Signal\"(\"c_u_Name\",\"c_u_Url\",\"c_u_Raised\",\"c_u_Identity\"" +
                ",\"c_r_Event\") VALUES(?,?,?,?,?)";
            if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                cmd.CommandText = (cmd.CommandText + " SELECT convert(bigint,SCOPE_IDENTITY())");
            }
            else if (this._dbConnection.Driver.ToLower().StartsWith("psql")) {
                cmd.CommandText = (cmd.CommandText + "; SELECT lastval();");
            }
            // Name, Url and Identity are checked in that order, and the first null one is
            // reported. Each failure first disposes the command and closes a connection opened by
            // this call.
            if ((Name == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Name must not be null!");
            }
            cmd.Parameters.Add("c_u_Name", System.Data.Odbc.OdbcType.NVarChar, 100);
            cmd.Parameters["c_u_Name"].Value = Name;
            if ((Url == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Url must not be null!");
            }
            cmd.Parameters.Add("c_u_Url", System.Data.Odbc.OdbcType.NVarChar, 400);
            cmd.Parameters["c_u_Url"].Value = Url;
            // Raised is a non-nullable DateTime, so a value is always sent. The same holds for
            // EventID below.
            cmd.Parameters.Add("c_u_Raised", System.Data.Odbc.OdbcType.DateTime);
            cmd.Parameters["c_u_Raised"].Value = Raised;
            if ((Identity == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Identity must not be null!");
            }
            cmd.Parameters.Add("c_u_Identity", System.Data.Odbc.OdbcType.NVarChar, 255);
            cmd.Parameters["c_u_Identity"].Value = Identity;
            cmd.Parameters.Add("c_r_Event", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_r_Event"].Value = EventID;
            // Six ? marks match five parameters here, counted in the VALUES list only; the added
            // order Name, Url, Raised, Identity, Event follows the column list.
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            if (this._dbConnection.Driver.ToLower().StartsWith("myodbc")) {
                dr.Close();
                cmd.Dispose();
                cmd = this._dbConnection.CreateCommand();
                if ((this._dbTransaction != null)) {
                    cmd.Transaction = this._dbTransaction;
                }
                cmd.CommandText = "SELECT LAST_INSERT_ID()";
                dr = cmd.ExecuteReader();
            }
            dr.Read();
            rv = (dr.IsDBNull(0) ? 0 : (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0)));
            dr.Close();
            dr.Dispose();
            cmd.Dispose();
            this.DBClose();
            if ((rv == 0)) {
                throw new System.Exception("Insert operation failed!");
            }
            return rv;
        }
        
        /// <summary>
        /// Deletes one signal by c_id. It returns 1 or throws with the affected count, after the
        /// delete has already run.
        /// </summary>
        public int DeleteSignal(long ID) {
            int rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "delete from \"t_signal_u_Signal\" where \"c_id\" = ?";
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            rv = cmd.ExecuteNonQuery();
            cmd.Dispose();
            this.DBClose();
            if ((rv != 1)) {
                throw new System.Exception(("Delete resulted in " + (rv.ToString() + " objects being deleted!")));
            }
            return rv;
        }
        
        /// <summary>
        /// Fetches one signal by c_id. Name, Url, Raised, Identity and EventID must not be NULL;
        /// Result and State may be NULL. As in GetEvent, the row count must be exactly 1.
        /// </summary>
        public returnGetSignal GetSignal(long ID) {
            returnGetSignal rv = new returnGetSignal();
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "select \"c_id\",\"c_u_Name\",\"c_u_Url\",\"c_u_Raised\",\"c_u_Result\",\"c_u_Identity\",\"" +
                "c_u_State\",\"c_r_Event\" from \"t_signal_u_Signal\" where \"c_id\"= ?";
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            int cnt = 0;
            while (dr.Read()) {
                cnt = (cnt + 1);
                if (dr.IsDBNull(0)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'ID\'");
                }
                else {
                    rv.ID = (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0));
                }
                if (dr.IsDBNull(1)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Name\'");
                }
                else {
                    rv.Name = dr.GetString(1);
                }
                if (dr.IsDBNull(2)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Url\'");
                }
                else {
                    rv.Url = dr.GetString(2);
                }
                if (dr.IsDBNull(3)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Raised\'");
                }
                else {
                    // Raised is required, so it is read straight into a DateTime rather than a
                    // Nullable.
                    rv.Raised = dr.GetDateTime(3);
                }
                if (dr.IsDBNull(4)) {
                    rv.Result = null;
                }
                else {
                    rv.Result = dr.GetString(4);
                }
                if (dr.IsDBNull(5)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Identity\'");
                }
                else {
                    rv.Identity = dr.GetString(5);
                }
                if (dr.IsDBNull(6)) {
                    rv.State = null;
                }
                else {
                    rv.State = dr.GetString(6);
                }
                if (dr.IsDBNull(7)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'EventID\'");
                }
                else {
                    // The reference column uses the same Int64/Int32 switch as the key, widened to
                    // long.
                    rv.EventID = (typeof(long).Equals(dr.GetFieldType(7)) ? dr.GetInt64(7) : dr.GetInt32(7));
                }
            }
            dr.Close();
            dr.Dispose();
            cmd.Dispose();
            this.DBClose();
            if ((cnt != 1)) {
                throw new System.Exception("Operation selected no rows!");
            }
            return rv;
        }
        
        /// <summary>
        /// Overwrites all seven signal columns for the given c_id. Name, Url and Identity must be
        /// non-null, while null Result or State writes SQL NULL.
        /// </summary>
        public int SetSignal(long ID, string Name, string Url, System.DateTime Raised, string Result, string Identity, string State, long EventID) {
            int rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "update \"t_signal_u_Signal\" set \"c_u_Name\"=?,\"c_u_Url\"=?,\"c_u_Raised\"=?,\"c_u_Resul" +
                "t\"=?,\"c_u_Identity\"=?,\"c_u_State\"=?,\"c_r_Event\"=? where \"c_id\" = ?";
            if ((Name == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Name must not be null!");
            }
            cmd.Parameters.Add("c_u_Name", System.Data.Odbc.OdbcType.NVarChar, 100);
            cmd.Parameters["c_u_Name"].Value = Name;
            if ((Url == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Url must not be null!");
            }
            cmd.Parameters.Add("c_u_Url", System.Data.Odbc.OdbcType.NVarChar, 400);
            cmd.Parameters["c_u_Url"].Value = Url;
            cmd.Parameters.Add("c_u_Raised", System.Data.Odbc.OdbcType.DateTime);
            cmd.Parameters["c_u_Raised"].Value = Raised;
            // Result is declared as NVarChar(50), smaller than the 255 used for Identity and
            // State.
            cmd.Parameters.Add("c_u_Result", System.Data.Odbc.OdbcType.NVarChar, 50);
            cmd.Parameters["c_u_Result"].Value = ((Result == null) ? ((object)(System.DBNull.Value)) : Result);
            if ((Identity == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Identity must not be null!");
            }
            cmd.Parameters.Add("c_u_Identity", System.Data.Odbc.OdbcType.NVarChar, 255);
            cmd.Parameters["c_u_Identity"].Value = Identity;
            cmd.Parameters.Add("c_u_State", System.Data.Odbc.OdbcType.NVarChar, 255);
            cmd.Parameters["c_u_State"].Value = ((State == null) ? ((object)(System.DBNull.Value)) : State);
            cmd.Parameters.Add("c_r_Event", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_r_Event"].Value = EventID;
            // The key parameter is added last because its ? mark comes after the SET list in the
            // WHERE clause.
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            rv = cmd.ExecuteNonQuery();
            cmd.Dispose();
            this.DBClose();
            if ((rv != 1)) {
                throw new System.Exception(("Update resulted in " + (rv.ToString() + " objects being updated!")));
            }
            return rv;
        }
        
        /// <summary>
        /// Lists signals with the same limit rules as ListEvent and no ORDER BY. Rows with NULL in
        /// a required column throw mid-read.
        /// </summary>
        public returnListSignal[] ListSignal(System.Nullable<System.Int32> maxRowsToReturn) {
            returnListSignal[] rv = null;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            if ((maxRowsToReturn.HasValue && (maxRowsToReturn.Value > 0))) {
                if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                    cmd.CommandText = (("SELECT TOP " + (maxRowsToReturn.Value + " \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u" +
                        "_Result\", \"c_u_Identity\", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\"")));
                }
                else {
                    cmd.CommandText = (("SELECT \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u_Result\", \"c_u_Identit" +
                        "y\", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\" LIMIT " + maxRowsToReturn.Value));
                }
            }
            else {
                cmd.CommandText = "SELECT \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u_Result\", \"c_u_Identity\"" +
                    ", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\"";
            }
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            System.Collections.Generic.List<returnListSignal> _result = new System.Collections.Generic.List<returnListSignal>();
            while (dr.Read()) {
                returnListSignal _rowresult = new returnListSignal();
                if (dr.IsDBNull(0)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'ID\'");
                }
                else {
                    _rowresult.ID = (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0));
                }
                if (dr.IsDBNull(1)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Name\'");
                }
                else {
                    _rowresult.Name = dr.GetString(1);
                }
                if (dr.IsDBNull(2)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Url\'");
                }
                else {
                    _rowresult.Url = dr.GetString(2);
                }
                if (dr.IsDBNull(3)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Raised\'");
                }
                else {
                    _rowresult.Raised = dr.GetDateTime(3);
                }
                if (dr.IsDBNull(4)) {
                    _rowresult.Result = null;
                }
                else {
                    _rowresult.Result = dr.GetString(4);
                }
                if (dr.IsDBNull(5)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Identity\'");
                }
                else {
                    _rowresult.Identity = dr.GetString(5);
                }
                if (dr.IsDBNull(6)) {
                    _rowresult.State = null;
                }
                else {
                    _rowresult.State = dr.GetString(6);
                }
                if (dr.IsDBNull(7)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'EventID\'");
                }
                else {
                    _rowresult.EventID = (typeof(long).Equals(dr.GetFieldType(7)) ? dr.GetInt64(7) : dr.GetInt32(7));
                }
                _result.Add(_rowresult);
            }
            dr.Close();
            dr.Dispose();
            rv = _result.ToArray();
            cmd.Dispose();
            this.DBClose();
            return rv;
        }
        
        /// <summary>
        /// Lists the signals whose c_r_Event equals EventID. Limit rules are the same as in
        /// ListEvent, with no ordering.
        /// </summary>
        public returnListSignalByEvent[] ListSignalByEvent(System.Nullable<System.Int32> maxRowsToReturn, long EventID) {
            returnListSignalByEvent[] rv = null;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            if ((maxRowsToReturn.HasValue && (maxRowsToReturn.Value > 0))) {
                if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                    cmd.CommandText = (("SELECT TOP " + (maxRowsToReturn.Value + (" \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u" +
                        "_Result\", \"c_u_Identity\", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\" WHERE \"c_r" +
                        "_Event\"=?"))));
                }
                else {
                    cmd.CommandText = (("SELECT \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u_Result\", \"c_u_Identit" +
                        "y\", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\" WHERE \"c_r_Event\"=? LIMIT " + maxRowsToReturn.Value));
                }
            }
            else {
                cmd.CommandText = "SELECT \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u_Result\", \"c_u_Identity\"" +
                    ", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\" WHERE \"c_r_Event\"=?";
            }
            // EventID is bound as BigInt to the single ? mark in the WHERE clause.
            cmd.Parameters.Add("1_EventID", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["1_EventID"].Value = EventID;
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            System.Collections.Generic.List<returnListSignalByEvent> _result = new System.Collections.Generic.List<returnListSignalByEvent>();
            while (dr.Read()) {
                returnListSignalByEvent _rowresult = new returnListSignalByEvent();
                if (dr.IsDBNull(0)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'ID\'");
                }
                else {
                    _rowresult.ID = (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0));
                }
                if (dr.IsDBNull(1)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Name\'");
                }
                else {
                    _rowresult.Name = dr.GetString(1);
                }
                if (dr.IsDBNull(2)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Url\'");
                }
                else {
                    _rowresult.Url = dr.GetString(2);
                }
                if (dr.IsDBNull(3)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Raised\'");
                }
                else {
                    _rowresult.Raised = dr.GetDateTime(3);
                }
                if (dr.IsDBNull(4)) {
                    _rowresult.Result = null;
                }
                else {
                    _rowresult.Result = dr.GetString(4);
                }
                if (dr.IsDBNull(5)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Identity\'");
                }
                else {
                    _rowresult.Identity = dr.GetString(5);
                }
                if (dr.IsDBNull(6)) {
                    _rowresult.State = null;
                }
                else {
                    _rowresult.State = dr.GetString(6);
                }
                if (dr.IsDBNull(7)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'EventID\'");
                }
                else {
                    _rowresult.EventID = (typeof(long).Equals(dr.GetFieldType(7)) ? dr.GetInt64(7) : dr.GetInt32(7));
                }
                _result.Add(_rowresult);
            }
            dr.Close();
            dr.Dispose();
            rv = _result.ToArray();
            cmd.Dispose();
            this.DBClose();
            return rv;
        }
        
        /// <summary>
        /// Lists signals that match both Name and Identity, highest c_id first. With
        /// maxRowsToReturn = 1, only the row with the largest c_id among the matches is returned.
        /// </summary>
        public returnListSignalByNameIdentity[] ListSignalByNameIdentity(System.Nullable<System.Int32> maxRowsToReturn, string Name, string Identity) {
            returnListSignalByNameIdentity[] rv = null;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            if ((maxRowsToReturn.HasValue && (maxRowsToReturn.Value > 0))) {
                // In the sqlsrv form, TOP follows SELECT and the ORDER BY stays at the end. In the
                // other form, LIMIT must come after ORDER BY, so the order is applied before rows
                // are cut.
                if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                    cmd.CommandText = (("SELECT TOP " + (maxRowsToReturn.Value + " \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c" +
                        "_u_Result\", \"c_u_Identity\", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\" WHERE" +
                        " \"c_u_Name\"=? and \"c_u_Identity\"=? ORDER BY \"c_id\" desc ")));
                }
                else {
                    cmd.CommandText = (("SELECT \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u_Result\", \"c_u_Identit" +
                        "y\", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\" WHERE \"c_u_Name\"=? and \"c_u_Identity\"" +
                        "=? ORDER BY \"c_id\" desc  LIMIT " + maxRowsToReturn.Value));
                }
            }
            else {
                cmd.CommandText = "SELECT \"c_id\", \"c_u_Name\", \"c_u_Url\", \"c_u_Raised\", \"c_u_Result\", \"c_u_Identity\"" +
                    ", \"c_u_State\", \"c_r_Event\" FROM \"t_signal_u_Signal\" WHERE \"c_u_Name\"=? and \"c_u_Identity\"=? ORDE" +
                    "R BY \"c_id\" desc ";
            }
            // The two parameters are added in the order of their ? marks, Name and then Identity.
            // Swapping the Add calls would compare each column against the other value.
            cmd.Parameters.Add("1_Name", System.Data.Odbc.OdbcType.NVarChar);
            cmd.Parameters["1_Name"].Value = ((Name == null) ? ((object)(System.DBNull.Value)) : Name);
            cmd.Parameters.Add("2_Identity", System.Data.Odbc.OdbcType.NVarChar);
            // A null argument binds SQL NULL, which under standard SQL matches no row.
            cmd.Parameters["2_Identity"].Value = ((Identity == null) ? ((object)(System.DBNull.Value)) : Identity);
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            System.Collections.Generic.List<returnListSignalByNameIdentity> _result = new System.Collections.Generic.List<returnListSignalByNameIdentity>();
            while (dr.Read()) {
                returnListSignalByNameIdentity _rowresult = new returnListSignalByNameIdentity();
                if (dr.IsDBNull(0)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'ID\'");
                }
                else {
                    _rowresult.ID = (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0));
                }
                if (dr.IsDBNull(1)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Name\'");
                }
                else {
                    _rowresult.Name = dr.GetString(1);
                }
                if (dr.IsDBNull(2)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Url\'");
                }
                else {
                    _rowresult.Url = dr.GetString(2);
                }
                if (dr.IsDBNull(3)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Raised\'");
                }
                else {
                    _rowresult.Raised = dr.GetDateTime(3);
                }
                if (dr.IsDBNull(4)) {
                    _rowresult.Result = null;
                }
                else {
                    _rowresult.Result = dr.GetString(4);
                }
                if (dr.IsDBNull(5)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'Identity\'");
                }
                else {
                    _rowresult.Identity = dr.GetString(5);
                }
                if (dr.IsDBNull(6)) {
                    _rowresult.State = null;
                }
                else {
                    _rowresult.State = dr.GetString(6);
                }
                if (dr.IsDBNull(7)) {
                    throw new System.Exception("Value \'null\' is not allowed for \'EventID\'");
                }
                else {
                    _rowresult.EventID = (typeof(long).Equals(dr.GetFieldType(7)) ? dr.GetInt64(7) : dr.GetInt32(7));
                }
                _result.Add(_rowresult);
            }
            dr.Close();
            dr.Dispose();
            rv = _result.ToArray();
            cmd.Dispose();
            this.DBClose();
            return rv;
        }
        
        /// <summary>
        /// Changes only the NextFilter column of one event; null writes SQL NULL. It returns 1 or
        /// throws with the affected count.
        /// </summary>
        public int SetEventNextFilter(long ID, string NextFilter) {
            int rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "update \"t_signal_u_Event\" set \"c_u_NextFilter\"=? where \"c_id\" = ?";
            cmd.Parameters.Add("c_u_NextFilter", System.Data.Odbc.OdbcType.NVarChar, 255);
            cmd.Parameters["c_u_NextFilter"].Value = ((NextFilter == null) ? ((object)(System.DBNull.Value)) : NextFilter);
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            rv = cmd.ExecuteNonQuery();
            cmd.Dispose();
            this.DBClose();
            if ((rv != 1)) {
                throw new System.Exception(("Update resulted in " + (rv.ToString() + " objects being updated!")));
            }
            return rv;
        }
        
        /// <summary>
        /// Changes only the LastScan column of one event. An empty Nullable writes SQL NULL, and
        /// the affected row count must be exactly 1.
        /// </summary>
        public int SetEventLastScan(long ID, System.Nullable<System.DateTime> LastScan) {
            int rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "update \"t_signal_u_Event\" set \"c_u_LastScan\"=? where \"c_id\" = ?";
            cmd.Parameters.Add("c_u_LastScan", System.Data.Odbc.OdbcType.DateTime);
            cmd.Parameters["c_u_LastScan"].Value = (LastScan.HasValue ? ((object)(LastScan)) : System.DBNull.Value);
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            rv = cmd.ExecuteNonQuery();
            cmd.Dispose();
            this.DBClose();
            if ((rv != 1)) {
                throw new System.Exception(("Update resulted in " + (rv.ToString() + " objects being updated!")));
            }
            return rv;
        }
        
        /// <summary>
        /// Like NewEvent, but it also stores NextFilter, with null sent as SQL NULL. The same
        /// driver-specific key retrieval applies.
        /// </summary>
        public long NewEventNextFilter(string Name, string NextFilter) {
            long rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "INSERT INTO \"t_signal_u_Event\"(\"c_u_Name\",\"c_u_NextFilter\") VALUES(?,?)";
            if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                cmd.CommandText = (cmd.CommandText + " SELECT convert(bigint,SCOPE_IDENTITY())");
            }
            else if (this._dbConnection.Driver.ToLower().StartsWith("psql")) {
                cmd.CommandText = (cmd.CommandText + "; SELECT lastval();");
            }
            if ((Name == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Name must not be null!");
            }
            cmd.Parameters.Add("c_u_Name", System.Data.Odbc.OdbcType.NVarChar, 100);
            cmd.Parameters["c_u_Name"].Value = Name;
            cmd.Parameters.Add("c_u_NextFilter", System.Data.Odbc.OdbcType.NVarChar, 255);
            cmd.Parameters["c_u_NextFilter"].Value = ((NextFilter == null) ? ((object)(System.DBNull.Value)) : NextFilter);
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            if (this._dbConnection.Driver.ToLower().StartsWith("myodbc")) {
                dr.Close();
                cmd.Dispose();
                cmd = this._dbConnection.CreateCommand();
                if ((this._dbTransaction != null)) {
                    cmd.Transaction = this._dbTransaction;
                }
                cmd.CommandText = "SELECT LAST_INSERT_ID()";
                dr = cmd.ExecuteReader();
            }
            dr.Read();
            rv = (dr.IsDBNull(0) ? 0 : (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0)));
            dr.Close();
            dr.Dispose();
            cmd.Dispose();
            this.DBClose();
            if ((rv == 0)) {
                throw new System.Exception("Insert operation failed!");
            }
            return rv;
        }
        
        /// <summary>
        /// Returns the single event whose name equals Name. It opens no connection itself;
        /// ListEventByName does the database work and its own DBConnect/DBClose pair.
        /// </summary>
        public returnGetEventByName GetEventByName(string Name) {
            returnGetEventByName rv = new returnGetEventByName();
            // A null Name would match nothing in the query. It is rejected here instead, before
            // any database work, so there is nothing to close.
            if ((Name == null)) {
                throw new System.Exception("Name must not be null!");
            }
            // The limit is 2 so that duplicates show up without reading every row. No match gives
            // 0 rows and two equal names give 2; both throw below.
            returnListEventByName[] _rows = this.ListEventByName(new System.Nullable<int>(2), Name);
            if ((_rows.Length != 1)) {
                throw new System.Exception("Scalar operation did not return one row!");
            }
            rv.ID = _rows[0].ID;
            rv.Name = _rows[0].Name;
            rv.NextFilter = _rows[0].NextFilter;
            rv.LastScan = _rows[0].LastScan;
            return rv;
        }
        
        /// <summary>
        /// Like NewSignal, but State is also written in the insert, with null sent as SQL NULL.
        /// Result is left to the table default.
        /// </summary>
        public long NewSignalSend(string Name, string Url, System.DateTime Raised, string Identity, string State, long EventID) {
            long rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "INSERT INTO \"t_signal_u_Signal\"(\"c_u_Name\",\"c_u_Url\",\"c_u_Raised\",\"c_u_Identity\"" +
                ",\"c_u_State\",\"c_r_Event\") VALUES(?,?,?,?,?,?)";
            if (this._dbConnection.Driver.ToLower().StartsWith("sqlsrv")) {
                cmd.CommandText = (cmd.CommandText + " SELECT convert(bigint,SCOPE_IDENTITY())");
            }
            else if (this._dbConnection.Driver.ToLower().StartsWith("psql")) {
                cmd.CommandText = (cmd.CommandText + "; SELECT lastval();");
            }
            if ((Name == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Name must not be null!");
            }
            cmd.Parameters.Add("c_u_Name", System.Data.Odbc.OdbcType.NVarChar, 100);
            cmd.Parameters["c_u_Name"].Value = Name;
            if ((Url == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Url must not be null!");
            }
            cmd.Parameters.Add("c_u_Url", System.Data.Odbc.OdbcType.NVarChar, 400);
            cmd.Parameters["c_u_Url"].Value = Url;
            cmd.Parameters.Add("c_u_Raised", System.Data.Odbc.OdbcType.DateTime);
            cmd.Parameters["c_u_Raised"].Value = Raised;
            if ((Identity == null)) {
                cmd.Dispose();
                this.DBClose();
                throw new System.Exception("Identity must not be null!");
            }
            cmd.Parameters.Add("c_u_Identity", System.Data.Odbc.OdbcType.NVarChar, 255);
            cmd.Parameters["c_u_Identity"].Value = Identity;
            cmd.Parameters.Add("c_u_State", System.Data.Odbc.OdbcType.NVarChar, 255);
            // State is optional, so it is not checked for null as Name, Url and Identity are.
            cmd.Parameters["c_u_State"].Value = ((State == null) ? ((object)(System.DBNull.Value)) : State);
            cmd.Parameters.Add("c_r_Event", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_r_Event"].Value = EventID;
            System.Data.Odbc.OdbcDataReader dr = cmd.ExecuteReader();
            if (this._dbConnection.Driver.ToLower().StartsWith("myodbc")) {
                dr.Close();
                cmd.Dispose();
                cmd = this._dbConnection.CreateCommand();
                if ((this._dbTransaction != null)) {
                    cmd.Transaction = this._dbTransaction;
                }
                cmd.CommandText = "SELECT LAST_INSERT_ID()";
                dr = cmd.ExecuteReader();
            }
            dr.Read();
            rv = (dr.IsDBNull(0) ? 0 : (typeof(long).Equals(dr.GetFieldType(0)) ? dr.GetInt64(0) : dr.GetInt32(0)));
            dr.Close();
            dr.Dispose();
            cmd.Dispose();
            this.DBClose();
            if ((rv == 0)) {
                throw new System.Exception("Insert operation failed!");
            }
            return rv;
        }
        
        /// <summary>
        /// Writes only the Result column of one signal; null writes SQL NULL. It returns 1, or
        /// throws when the update changed any other number of rows.
        /// </summary>
        public int SetSignalSent(long ID, string Result) {
            int rv = 0;
            this.DBConnect();
            System.Data.Odbc.OdbcCommand cmd = this.DBCreateCommand();
            cmd.CommandText = "update \"t_signal_u_Signal\" set \"c_u_Result\"=? where \"c_id\" = ?";
            cmd.Parameters.Add("c_u_Result", System.Data.Odbc.OdbcType.NVarChar, 50);
            cmd.Parameters["c_u_Result"].Value = ((Result == null) ? ((object)(System.DBNull.Value)) : Result);
            cmd.Parameters.Add("c_id", System.Data.Odbc.OdbcType.BigInt);
            cmd.Parameters["c_id"].Value = ID;
            cmd.Connection = this._dbConnection;
            rv = cmd.ExecuteNonQuery();
            cmd.Dispose();
            this.DBClose();
            if ((rv != 1)) {
                throw new System.Exception(("Update resulted in " + (rv.ToString() + " objects being updated!")));
            }
            return rv;
        }
    }
}
