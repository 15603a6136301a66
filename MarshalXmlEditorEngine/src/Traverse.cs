/*
 * Walks a directory tree and loads each matching file as a Document. For each one it runs the
 * configured root operations on its document element and saves the file if it changed. Progress is
 * reported through a Cursor whose Event method updates counters and then notifies an optional
 * callback and the custom listener. Run creates a fresh Cursor per call, so counters never carry
 * over between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Marshal.XmlEditor.Engine
{
    public class Traverse
    {
        protected List<Operation> _rootOperations = new List<Operation>();
        protected bool _aipOnly = false;
        protected string _documentNamespace = null;
        protected string _pattern = null;
        protected bool _flat = false;
        protected bool _ignoreChanges = false;
        protected PrefixUriPairs _namespaces;
        protected Configuration.CustomListener _listener;

        public class Cursor
        {
            public enum ECursorState
            { 
                ENTER,
                PROCESSING,
                PROCESSED,
                EXIT
            }

            public delegate void TraverseCallback(Cursor cursor);

            protected TraverseCallback _callback;
            protected Configuration.CustomListener _listener;

            private int _folders = 0;
            private int _files = 0;
            private int _depth = 0;
            private FileSystemInfo _current = null;
            private ECursorState _state = ECursorState.ENTER;

            public int Folders
            {
                get { return _folders; }
            }

            public int Files
            {
                get { return _files; }
            }

            public int Depth
            {
                get { return _depth; }
            }

            public FileSystemInfo Current
            {
                get { return _current; }
            }

            public ECursorState State
            {
                get { return _state; }
            }

            /// <summary>
            /// True only when a listener exists and it asks to skip the file.
            /// </summary>
            public bool OptOut(string fileName)
            {
                return _listener != null && _listener.OptOut(fileName);
            }

            /// <summary>
            /// Sets the state and current item first, so callbacks can read them. ENTER raises
            /// Depth, EXIT lowers it and counts a finished folder, PROCESSED counts a file, and
            /// PROCESSING changes no counter. Example: a root holding one subfolder, each with a
            /// matching file, ends with Folders 2, Files 2 and Depth back at 0.
            /// </summary>
            public void Event(ECursorState state, FileSystemInfo current)
            {
                _state = state;
                _current = current;

                switch (_state)
                {
                    case ECursorState.ENTER: _depth++; break;
                    case ECursorState.EXIT: _depth--; _folders++; break;
                    case ECursorState.PROCESSING: break;
                    case ECursorState.PROCESSED: _files++; break;
                }

                if (_callback != null)
                    _callback(this);
                
                if ( _listener != null )
                    _listener.TraverseCallback(this);
            }

            public Cursor()
            {
            }

            public Cursor( TraverseCallback callback, Configuration.CustomListener listener)
            {
                _callback = callback;
                _listener = listener;
            }
        }

        public Cursor Run(DirectoryInfo dir, Cursor.TraverseCallback callback = null)
        {
            Cursor cursor = new Cursor(callback, _listener);
            RunDirectory(cursor, dir);
            return cursor;
        }

        /// <summary>
        /// For each directory the events come in this order: ENTER, then PROCESSING and PROCESSED
        /// for each handled file, then the subdirectories recursively (skipped when flat), then
        /// EXIT. Files are therefore handled before descending.
        /// </summary>
        protected void RunDirectory(Cursor cursor, DirectoryInfo dir)
        {
            cursor.Event(Cursor.ECursorState.ENTER, dir);

            new List<FileInfo>(dir.GetFiles(_pattern)).ForEach(delegate(FileInfo file)
            {
                // With aipOnly set, a file is taken only when its name without extension equals
                // its folder's name, by a case-sensitive, culture-aware comparison: Data/Data.xml
                // passes, Data/Other.xml is skipped.
                if (!_aipOnly || String.Compare(file.Directory.Name, Path.GetFileNameWithoutExtension(file.Name)) == 0)
                {
                    if ( !cursor.OptOut(file.FullName) )
                        RunOperations(cursor, file);
                }
            });

            if (!_flat)
            {
                new List<DirectoryInfo>(dir.GetDirectories()).ForEach(delegate(DirectoryInfo subDir)
                {
                    RunDirectory(cursor, subDir);
                });
            }
         
	        cursor.Event(Cursor.ECursorState.EXIT, dir);
        }

        protected virtual void RunOperations(Cursor cursor, FileInfo file)
        {
            Document document = new Document(file, _namespaces, _ignoreChanges, _listener.GetCodeObject());
            // An empty DocumentNamespace accepts every file. Otherwise a file whose root element
            // is in another namespace still gets a Document built, but it is not processed, fires
            // no events and is not counted.
            if (String.IsNullOrEmpty(_documentNamespace) ||
                String.Compare(_documentNamespace, document.Doc.DocumentElement.NamespaceURI) == 0)
            {
                cursor.Event(Cursor.ECursorState.PROCESSING, file);
                // Operations run in configuration order on the same Document. An exception from
                // any of them leaves Run before SaveIfChanged and PROCESSED, so that file is
                // neither saved nor counted.
                _rootOperations.ForEach(delegate(Operation operation)
                {
                    operation.Run(document.Doc.DocumentElement, document);
                });
                document.SaveIfChanged(); 
                cursor.Event(Cursor.ECursorState.PROCESSED, file);
            }
        }

        public Traverse(Configuration config)
        {
            _namespaces = config.Namespaces;
            _rootOperations.AddRange(config.RootOperations);
            _aipOnly = config.aipOnly;
            _documentNamespace = config.DocumentNamespace;
            _pattern = config.Pattern;
            _flat = config.Flat;
            _ignoreChanges = config.IgnoreChanges;
            _listener = new Configuration.CustomListener(config.customListener);
        }

        protected Traverse()
        {
        }
    }
}
