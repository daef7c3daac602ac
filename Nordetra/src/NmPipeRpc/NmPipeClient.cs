using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Nordetra.NmPipeRpc
{
    /// <summary>The client side of NmPipeServer: connects to PipeName and sends text messages.</summary>
    public class NmPipeClient
    {
        private NamedPipeClientStream _stream;
        private StreamWriter _writer;

        public string PipeName { get; set; }

        /// <summary>False when no server listens on the pipe within five seconds.</summary>
        public bool Connect()
        {
            try
            {
                _stream = new NamedPipeClientStream(".", NmPipeServer.ShortName(PipeName), PipeDirection.InOut);
                _stream.Connect(5000);
                _writer = new StreamWriter(_stream, new UTF8Encoding(false)) { AutoFlush = true };
                return true;
            }
            catch (Exception)
            {
                _stream?.Dispose();
                _stream = null;
                return false;
            }
        }

        public void SendMessage(string message)
        {
            _writer.WriteLine(message);
        }
    }
}
