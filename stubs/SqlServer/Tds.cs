// Stands for SQL Server's network layer: the TDS 7.4 packets and tokens that System.Data.SqlClient speaks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    /// <summary>One TDS parameter or result column: its wire type and what it holds.</summary>
    public class TdsValue
    {
        public string Name;
        public byte Type;
        public int MaxLength;
        public byte Precision, Scale;
        public bool Output;
        public object Value;
    }

    /// <summary>One TDS conversation: a plain connection, or one MARS session inside it.</summary>
    public interface ITdsChannel
    {
        /// <summary>reset: the packet status bits 0x08 (reset the connection) and 0x10 (reset it but keep the transaction).</summary>
        int ReadMessage(out byte[] payload, out int reset);
        void WriteMessage(byte type, byte[] data);
    }

    /// <summary>Reads TDS messages (one or more packets) and writes responses split into packets.</summary>
    public class TdsStream : ITdsChannel
    {
        readonly NetworkStream net;
        public static int PacketSizeDefault = 4096;
        public int PacketSize = PacketSizeDefault;
        public TdsStream(NetworkStream s) { net = s; }

        void ReadFull(byte[] buf, int off, int len)
        {
            while (len > 0)
            {
                int n = net.Read(buf, off, len);
                if (n <= 0) throw new EndOfStreamException();
                off += n; len -= n;
            }
        }

        /// <summary>Reads a whole message; returns its packet type, or -1 when the client has gone.</summary>
        public int ReadMessage(out byte[] payload, out int reset)
        {
            reset = 0;
            var ms = new MemoryStream();
            var head = new byte[8];
            int type;
            try
            {
                while (true)
                {
                    ReadFull(head, 0, 8);
                    type = head[0];
                    reset |= head[1] & 0x18;
                    int len = (head[2] << 8) | head[3];
                    var body = new byte[len - 8];
                    ReadFull(body, 0, body.Length);
                    ms.Write(body, 0, body.Length);
                    if ((head[1] & 1) != 0) break;
                }
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException)
            {
                payload = null;
                return -1;
            }
            payload = ms.ToArray();
            return type;
        }

        public void WriteMessage(byte type, byte[] data)
        {
            foreach (var p in Packets(type, data, PacketSize)) net.Write(p, 0, p.Length);
        }

        /// <summary>Splits a message into TDS packets of at most size bytes.</summary>
        public static IEnumerable<byte[]> Packets(byte type, byte[] data, int size)
        {
            int max = size - 8, off = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off);
                var p = new byte[n + 8];
                p[0] = type;
                p[1] = (byte)(off + n >= data.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                // Bytes 4 and 5 stay zero, so every packet carries SPID 0, whereas SQL Server
                // writes the session's SPID into those bytes of each response packet.
                p[6] = id++;
                Buffer.BlockCopy(data, off, p, 8, n);
                yield return p;
                off += n;
            } while (off < data.Length);
        }
    }

    /// <summary>
    /// MARS: the session multiplexing protocol (SMP) that carries several TDS sessions over one
    /// connection. Each 16-byte header names the session, its flags (SYN, ACK, FIN, DATA), a
    /// sequence number and the highest sequence number the sender will accept.
    /// </summary>
    public class Smux
    {
        readonly NetworkStream net;
        readonly object sendLock = new object();
        public int PacketSize = TdsStream.PacketSizeDefault;
        readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();

        public Smux(NetworkStream s) { net = s; }

        public class Channel : ITdsChannel
        {
            public Smux Mux;
            public int Id;
            public uint Received, SendSeq, SendWindow = 4;
            public readonly System.Collections.Concurrent.BlockingCollection<(int type, byte[] payload, int reset)> Inbox = new System.Collections.Concurrent.BlockingCollection<(int, byte[], int)>();
            public readonly Queue<byte[]> Outbox = new Queue<byte[]>();
            public readonly MemoryStream Partial = new MemoryStream();
            public readonly MemoryStream Message = new MemoryStream();
            int msgType = -1;
            int msgReset;

            public int ReadMessage(out byte[] payload, out int reset)
            {
                payload = null; reset = 0;
                if (!Inbox.TryTake(out var m, -1) || m.type < 0) return -1;
                payload = m.payload; reset = m.reset;
                return m.type;
            }

            public void WriteMessage(byte type, byte[] data)
            {
                lock (Mux.sendLock)
                {
                    foreach (var p in TdsStream.Packets(type, data, Mux.PacketSize)) Outbox.Enqueue(p);
                    Mux.Flush(this);
                }
            }

            /// <summary>Collects TDS packets from DATA payloads; a packet with EOM completes a message.</summary>
            public void Data(byte[] body)
            {
                Partial.Write(body, 0, body.Length);
                var buf = Partial.ToArray();
                int pos = 0;
                while (buf.Length - pos >= 8)
                {
                    int len = (buf[pos + 2] << 8) | buf[pos + 3];
                    if (buf.Length - pos < len) break;
                    if (msgType < 0) { msgType = buf[pos]; msgReset = buf[pos + 1] & 0x18; }
                    Message.Write(buf, pos + 8, len - 8);
                    if ((buf[pos + 1] & 1) != 0)
                    {
                        Inbox.Add((msgType, Message.ToArray(), msgReset));
                        Message.SetLength(0);
                        msgType = -1;
                    }
                    pos += len;
                }
                Partial.SetLength(0);
                Partial.Write(buf, pos, buf.Length - pos);
            }
        }

        void Header(int flags, Channel c, uint seq, int length)
        {
            var h = new byte[16];
            h[0] = 0x53; h[1] = (byte)flags;
            BitConverter.GetBytes((ushort)c.Id).CopyTo(h, 2);
            BitConverter.GetBytes(16 + length).CopyTo(h, 4);
            BitConverter.GetBytes(seq).CopyTo(h, 8);
            BitConverter.GetBytes(c.Received + 4).CopyTo(h, 12);
            net.Write(h, 0, 16);
        }

        /// <summary>Sends queued packets of a session as far as the client's window allows.</summary>
        void Flush(Channel c)
        {
            while (c.Outbox.Count > 0 && c.SendSeq < c.SendWindow)
            {
                var p = c.Outbox.Dequeue();
                Header(0x08, c, c.SendSeq++, p.Length);
                net.Write(p, 0, p.Length);
            }
        }

        /// <summary>Reads SMP packets until the connection closes, starting serve on a thread for each new session.</summary>
        public void Run(Action<Channel> serve)
        {
            var head = new byte[16];
            try
            {
                while (true)
                {
                    Read(head, 16);
                    int flags = head[1], id = BitConverter.ToUInt16(head, 2);
                    int len = BitConverter.ToInt32(head, 4);
                    uint seq = BitConverter.ToUInt32(head, 8), window = BitConverter.ToUInt32(head, 12);
                    var body = new byte[len - 16];
                    Read(body, body.Length);
                    Channel c;
                    lock (sendLock)
                    {
                        if (!channels.TryGetValue(id, out c))
                        {
                            c = channels[id] = new Channel { Mux = this, Id = id };
                            var ch = c;
                            new System.Threading.Thread(() => serve(ch)) { IsBackground = true }.Start();
                        }
                        c.SendWindow = Math.Max(c.SendWindow, window);
                        if ((flags & 0x08) != 0)
                        {
                            c.Received = seq + 1;
                            c.Data(body);
                            Header(0x02, c, c.SendSeq, 0);
                        }
                        if ((flags & 0x04) != 0) { c.Inbox.Add((-1, null, 0)); channels.Remove(id); }
                        Flush(c);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException) { }
            finally { lock (sendLock) foreach (var c in channels.Values) c.Inbox.Add((-1, null, 0)); }
        }

        void Read(byte[] buf, int len)
        {
            int off = 0;
            while (off < len)
            {
                int n = net.Read(buf, off, len - off);
                if (n <= 0) throw new EndOfStreamException();
                off += n;
            }
        }
    }

    /// <summary>Parses the client's LOGIN7, SQL batch and RPC payloads.</summary>
    public class TdsParser
    {
        readonly byte[] b;
        public int Pos;
        public TdsParser(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More => Pos < b.Length;
        public byte U8() => b[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }

        /// <summary>Skips ALL_HEADERS, returning the transaction descriptor it names.</summary>
        public long AllHeaders()
        {
            int start = Pos, total = I32();
            long tx = 0;
            while (Pos < start + total)
            {
                int hlen = I32(), htype = U16();
                if (htype == 2) tx = BitConverter.ToInt64(b, Pos);
                Pos += hlen - 6;
            }
            Pos = start + total;
            return tx;
        }

        public static Dictionary<string, string> Login7(byte[] p)
        {
            var r = new Dictionary<string, string>();
            string Field(int at)
            {
                int off = BitConverter.ToUInt16(p, at), len = BitConverter.ToUInt16(p, at + 2);
                return Encoding.Unicode.GetString(p, off, len * 2);
            }
            // Only the user, application and database names and the packet size are read; the
            // password and the other LOGIN7 fields are ignored, so any login is accepted here,
            // unlike SQL Server, which verifies the credentials before replying.
            r["user"] = Field(40);
            r["app"] = Field(48);
            r["database"] = Field(68);
            r["packetsize"] = BitConverter.ToInt32(p, 8).ToString();
            return r;
        }

        /// <summary>Reads one RPC request: procedure name or id, then its parameters.</summary>
        public string Rpc(List<TdsValue> pars)
        {
            string proc;
            int nameLen = U16();
            // Only ids 10 and 13 get names here; SQL Server also knows the other well-known
            // procedure ids, such as 11 for sp_prepare, 12 for sp_execute and 15 for sp_unprepare,
            // which this stub reports as proc#11 and so on.
            if (nameLen == 0xFFFF) { int id = U16(); proc = id == 10 ? "sp_executesql" : id == 13 ? "sp_prepexec" : "proc#" + id; }
            else proc = Ucs2(nameLen);
            U16(); // option flags
            while (More && b[Pos] != 0xFF && b[Pos] != 0x80)
            {
                var v = new TdsValue { Name = Ucs2(U8()) };
                v.Output = (U8() & 1) != 0;
                ReadTypeInfo(v);
                v.Value = ReadValue(v);
                pars.Add(v);
            }
            return proc;
        }

        void ReadTypeInfo(TdsValue v)
        {
            v.Type = U8();
            switch (v.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: v.MaxLength = U8(); break;
                case 0x6A: case 0x6C: v.MaxLength = U8(); v.Precision = U8(); v.Scale = U8(); break;
                case 0x2A: case 0x2B: case 0x29: v.Scale = U8(); break;
                case 0x28: break;
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: v.MaxLength = U16(); Pos += 5; break;
                case 0xA5: case 0xAD: v.MaxLength = U16(); break;
                case 0x63: case 0x23: v.MaxLength = I32(); Pos += 5; break;
                case 0x22: v.MaxLength = I32(); break;
                case 0x30: v.MaxLength = 1; break;
                case 0x34: v.MaxLength = 2; break;
                case 0x38: v.MaxLength = 4; break;
                case 0x7F: v.MaxLength = 8; break;
                case 0x32: v.MaxLength = 1; break;
                case 0x3E: v.MaxLength = 8; break;
                case 0x3B: v.MaxLength = 4; break;
                case 0xF1: U8(); break; // xml without schema
                // Any other type throws here, among them sql_variant (0x62) and table-valued
                // parameters (0xF3), which SQL Server accepts as RPC parameters.
                default: throw new NotSupportedException("TDS type 0x" + v.Type.ToString("X2"));
            }
        }

        byte[] Plp()
        {
            long total = I64();
            if (total == -1) return null;
            var ms = new MemoryStream();
            for (int n = I32(); n != 0; n = I32()) ms.Write(Bytes(n), 0, n);
            return ms.ToArray();
        }

        static readonly DateTime Epoch1 = new DateTime(1, 1, 1);
        long UInt(int n) { long r = 0; for (int i = 0; i < n; i++) r |= (long)U8() << (8 * i); return r; }

        object ReadValue(TdsValue v)
        {
            byte[] raw;
            switch (v.Type)
            {
                case 0x30: return U8();
                case 0x34: return (short)U16();
                case 0x38: return I32();
                case 0x7F: return I64();
                case 0x32: return U8() != 0;
                case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
                case 0x3B: return BitConverter.ToSingle(Bytes(4), 0);
                case 0x26:
                    switch (U8()) { case 0: return null; case 1: return U8(); case 2: return (short)U16(); case 4: return I32(); default: return I64(); }
                case 0x68: return U8() == 0 ? null : (object)(U8() != 0);
                case 0x6D: { int n = U8(); return n == 0 ? null : n == 4 ? (object)BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0); }
                case 0x6E:
                    {
                        int n = U8(); if (n == 0) return null;
                        long m = n == 4 ? I32() : ((long)I32() << 32) | (uint)I32();
                        return m / 10000m;
                    }
                case 0x24: { int n = U8(); return n == 0 ? null : (object)new Guid(Bytes(16)); }
                case 0x6A: case 0x6C:
                    {
                        int n = U8(); if (n == 0) return null;
                        bool pos = U8() == 1;
                        var mag = new System.Numerics.BigInteger(Concat(Bytes(n - 1), new byte[] { 0 }));
                        var d = (decimal)mag;
                        for (int i = 0; i < v.Scale; i++) d /= 10;
                        return pos ? d : -d;
                    }
                case 0x6F:
                    {
                        int n = U8(); if (n == 0) return null;
                        if (n == 4) { int days = U16(), mins = U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
                        int d = I32(); uint t = (uint)I32();
                        return new DateTime(1900, 1, 1).AddDays(d).AddTicks((long)Math.Round(t * (10000000m / 300m)));
                    }
                case 0x28: { int n = U8(); return n == 0 ? null : (object)Epoch1.AddDays(UInt(3)); }
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int n = U8(); if (n == 0) return null;
                        int tl = v.Scale <= 2 ? 3 : v.Scale <= 4 ? 4 : 5;
                        long t = UInt(tl);
                        for (int i = v.Scale; i < 7; i++) t *= 10;
                        if (v.Type == 0x29) return new TimeSpan(t);
                        var dt = Epoch1.AddDays(UInt(3)).AddTicks(t);
                        if (v.Type == 0x2A) return dt;
                        short off = (short)U16();
                        return new DateTimeOffset(dt.AddMinutes(off), TimeSpan.FromMinutes(off));
                    }
                case 0xE7: case 0xEF:
                    raw = v.MaxLength == 0xFFFF ? Plp() : Short();
                    return raw == null ? null : Encoding.Unicode.GetString(raw);
                case 0xA7: case 0xAF:
                    raw = v.MaxLength == 0xFFFF ? Plp() : Short();
                    // The five collation bytes skipped in ReadTypeInfo are never consulted, so
                    // varchar and char values are always decoded as code page 1252, while SQL
                    // Server uses the code page of the collation the client sends.
                    return raw == null ? null : Encoding.GetEncoding(1252).GetString(raw);
                case 0xA5: case 0xAD:
                    return v.MaxLength == 0xFFFF ? Plp() : Short();
                case 0x63: case 0x23: case 0x22:
                    {
                        int n = I32(); if (n == -1) return null;
                        raw = Bytes(n);
                        return v.Type == 0x22 ? (object)raw : v.Type == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.GetEncoding(1252).GetString(raw);
                    }
                case 0xF1: raw = Plp(); return raw == null ? null : Encoding.Unicode.GetString(raw);
            }
            throw new NotSupportedException("TDS type 0x" + v.Type.ToString("X2"));
        }

        byte[] Short() { int n = U16(); return n == 0xFFFF ? null : Bytes(n); }
        static byte[] Concat(byte[] a, byte[] c) { var r = new byte[a.Length + c.Length]; a.CopyTo(r, 0); c.CopyTo(r, a.Length); return r; }
    }

    /// <summary>Builds the server's token stream.</summary>
    public class TdsWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        public void U8(int v) => Ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) { U16(v); U16(v >> 16); }
        public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        public void Bytes(byte[] v) => Ms.Write(v, 0, v.Length);
        public void BVarchar(string s) { s = s ?? ""; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { s = s ?? ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Writes a token whose 2-byte length prefix covers what body writes.</summary>
        public void Token(int token, Action<TdsWriter> body)
        {
            var inner = new TdsWriter();
            body(inner);
            U8(token); U16((int)inner.Ms.Length); Bytes(inner.Ms.ToArray());
        }

        public void EnvChange(int type, string newValue, string oldValue)
            => Token(0xE3, w => { w.U8(type); w.BVarchar(newValue); w.BVarchar(oldValue); });

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
            => Token(0xE3, w => { w.U8(type); w.U8(newValue.Length); w.Bytes(newValue); w.U8(oldValue.Length); w.Bytes(oldValue); });

        public void Done(int token, int status, long rows)
        {
            // CurCmd is fixed at 0xC1 for every DONE token, while SQL Server reports the command
            // that the token closes.
            U8(token); U16(status); U16(0xC1); I64(rows);
        }

        /// <summary>
        /// The server name is always SqlServer and the line number always 1, while SQL Server sends
        /// its own instance name and the batch line the message comes from.
        /// </summary>
        public void Error(int number, int cls, string message, int state = 1)
            => Token(0xAA, w => { w.I32(number); w.U8(state); w.U8(cls); w.UsVarchar(message); w.BVarchar("SqlServer"); w.BVarchar(""); w.I32(1); });

        /// <summary>
        /// State is fixed at 1 and class at 0 for every informational message, where SQL Server
        /// sends the message's actual state and severity.
        /// </summary>
        public void Info(int number, string message)
            => Token(0xAB, w => { w.I32(number); w.U8(1); w.U8(0); w.UsVarchar(message); w.BVarchar("SqlServer"); w.BVarchar(""); w.I32(1); });
    }
}
