/*
 * Lets only the first running copy of a program act as the main instance and forwards a string
 * from later copies to it. A named mutex with the given identifier decides which copy is first,
 * and a named pipe with the same identifier carries the text. The first instance calls
 * ListenForArgumentsFromSuccessiveInstances, and later ones call PassArgumentsToFirstInstance.
 * Each received text is raised through ArgumentsReceived on a background thread. Dispose releases
 * the mutex so that a later start can become first.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Threading;
using System.IO;

namespace RalbeTo
{
    public class SingleInstance : IDisposable
    {
        private readonly bool ownsMutex;
        private Mutex mutex;
        private string identifier;

        public event EventHandler<GenericEventArgs<string>> ArgumentsReceived;

        public SingleInstance(string id)
        {
            try
            {
                this.identifier = id;
                // Requests initial ownership; ownsMutex is true only when this call created the
                // mutex. If creation throws, ownsMutex stays false and the instance reports itself
                // as not first.
                this.mutex = new Mutex(true, this.identifier, out this.ownsMutex);
            }
            catch (Exception ex) { Console.WriteLine("Exception: " + ex.ToString()); }
        }

        public bool IsFirstInstance { get { return this.ownsMutex; } }

        /// <summary>
        /// ReleaseMutex must run on the thread that created the mutex, since only the owning thread
        /// may release it. Any failure is written to the console.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.mutex != null && this.ownsMutex)
                {
                    this.mutex.ReleaseMutex();
                }
                // Every instance closes its handle, the first one after releasing.
                if (this.mutex != null)
                {
                    this.mutex.Close();
                    this.mutex = null;
                }
            }
            catch (Exception ex) { Console.WriteLine("Exception: " + ex.ToString()); }
        }

        // Passes a string argument to the first instance
        public void PassArgumentsToFirstInstance(string argument)
        {
            try
            {
                using (var client = new NamedPipeClientStream(this.identifier))
                using (var writer = new StreamWriter(client))
                {
                    // Waits up to 2000 ms for the first instance's pipe. A timeout throws and is
                    // only logged, so the text is dropped.
                    client.Connect(2000);
                    // Disposing the writer at the end of the using blocks flushes the line and
                    // closes the pipe, which lets the server's read loop end.
                    writer.WriteLine(argument);
                }
            }
            catch (Exception ex) { Console.WriteLine("Exception: " + ex.ToString()); }
        }

        // Listens for arguments being passed from successive instances
        public void ListenForArgumentsFromSuccessiveInstances()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // One pipe instance serves one client at a time; Disconnect lets the same
                    // instance wait for the next client.
                    using (var server = new NamedPipeServerStream(this.identifier))
                    using (var reader = new StreamReader(server))
                    {
                        while (true)
                        {
                            server.WaitForConnection();
                            string argument = string.Empty;
                            // Reads until the client closes, which ReadLine tells by null where the
                            // pipe still reports a connection. Several lines are joined with no
                            // separator.
                            string line;
                            while (server.IsConnected && (line = reader.ReadLine()) != null)
                            {
                                argument += line;
                            }
                            // Raised on the pool thread running this task, so handlers that touch
                            // UI must marshal to its dispatcher.
                            CallOnArgumentsReceived(argument);
                            server.Disconnect();
                        }
                    }
                }
                catch (Exception ex) { Console.WriteLine("Exception: " + ex.ToString()); }
            });
        }

        /// <summary>
        /// A null state is passed on as an empty string. Handler exceptions are caught and logged
        /// here, so they do not stop the listener loop.
        /// </summary>
        public void CallOnArgumentsReceived(object state)
        {
            try
            {
                var handler = this.ArgumentsReceived;
                if (handler != null)
                {
                    if (state == null) state = string.Empty;
                    handler(this, new GenericEventArgs<string> { Data = state.ToString() });
                }
            }
            catch (Exception ex) { Console.WriteLine("Exception: " + ex.ToString()); }
        }
    }

    // Generic event args
    public class GenericEventArgs<TEventDataType> : EventArgs
    {
        public TEventDataType Data { get; set; }
    }
}
