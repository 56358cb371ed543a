// Stand-in for SQL Server on Linux: a listener on a loopback port speaking enough of TDS 7.4 for
// System.Data.SqlClient (pre-login without encryption, login with any SQL login, SQL batches,
// SQL with parameters, RPC calls of stored procedures with a return status, result sets and
// errors). The work is done by a SqlEngine on SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Pegasus.Stubs.SqlServer
{
    /// <summary>
    /// Serves TDS clients on 127.0.0.1, one thread each.
    /// </summary>
    public class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] s_collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private SqlEngine m_engine;
        private TcpListener m_listener;
        private List<TcpClient> m_clients = new List<TcpClient>();

        /// <summary>
        /// Makes a server doing its work on the engine.
        /// </summary>
        public TdsServer(SqlEngine engine)
        {
            m_engine = engine;
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port (0 for a free one) and gives the port.
        /// </summary>
        public int Start(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops listening and closes every client connection.
        /// </summary>
        public void Dispose()
        {
            m_listener.Stop();
            lock (m_clients)
            {
                m_clients.ForEach(client => client.Close());
                m_clients.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    lock (m_clients)
                    {
                        m_clients.Add(client);
                    }
                    Thread thread = new Thread(() => Serve(client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                byte type;
                byte[] message;
                while ((message = Receive(stream, out type)) != null)
                {
                    BinaryWriter writer = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    try
                    {
                        if (type == 0x12)
                        {
                            PreLogin(writer);
                        }
                        else if (type == 0x10)
                        {
                            // Any login is accepted and its message is ignored. No user name or
                            // password is checked, where SQL Server rejects an unknown login or a
                            // wrong password with error 18456.
                            Login(writer);
                        }
                        else if (type == 0x01)
                        {
                            int headers = BitConverter.ToInt32(message, 0);
                            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
                            WriteResults(writer, m_engine.ExecuteBatch(sql), 0xFD);
                            Done(writer, 0xFD, 0, 0, 0);
                        }
                        else if (type == 0x03)
                        {
                            Rpc(writer, message);
                        }
                        else if (type == 0x06)
                        {
                            // attention: the request has already been answered in full
                            Done(writer, 0xFD, 0x20, 0, 0);
                        }
                        else
                        {
                            // Other packet types, such as transaction manager requests, only get
                            // this error, where SQL Server handles them.
                            throw new SqlStandInException(50000, string.Format("Packet type {0} is not supported.", type));
                        }
                    }
                    catch (Exception e)
                    {
                        writer.BaseStream.SetLength(0);
                        Error(writer, e);
                        Done(writer, type == 0x03 ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                    }
                    Send(stream, ((MemoryStream)writer.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
                // the client went away or the server stopped
            }
            catch (ObjectDisposedException)
            {
                // the server stopped
            }
            finally
            {
                client.Close();
                lock (m_clients)
                {
                    m_clients.Remove(client);
                }
            }
        }

        // Reads one message (packets up to the one marked end of message); null at end of stream.
        private static byte[] Receive(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        // Sends a tabular result message in packets of PacketSize.
        private static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        private static void PreLogin(BinaryWriter writer)
        {
            // options VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off): token, offset, length
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                writer.Write(tokens[i]);
                writer.Write(BigEndian(offset));
                writer.Write(BigEndian(options[i].Length));
                offset += options[i].Length;
            }
            writer.Write((byte)0xFF);
            Array.ForEach(options, writer.Write);
        }

        private static byte[] BigEndian(int value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        private static void Login(BinaryWriter writer)
        {
            // The database reported is always master, whatever database the login asked for, where
            // SQL Server switches to the login's initial database.
            EnvChange(writer, 1, "master");
            Token(writer, 0xE3, w =>
            {
                w.Write((byte)7);
                w.Write((byte)s_collation.Length);
                w.Write(s_collation);
                w.Write((byte)0);
            });
            // The packet size reported is always 4096, where SQL Server takes the size the client
            // asks for in its login.
            EnvChange(writer, 4, PacketSize.ToString());
            Token(writer, 0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(w, "SqlServer stand-in");
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            Done(writer, 0xFD, 0, 0, 0);
        }

        private static void EnvChange(BinaryWriter writer, byte type, string value)
        {
            Token(writer, 0xE3, w =>
            {
                w.Write(type);
                BVarChar(w, value);
                BVarChar(w, value);
            });
        }

        private void Rpc(BinaryWriter writer, byte[] message)
        {
            int position = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, position);
            // sp_executesql (number 10) is how SQL with parameters comes: the SQL, their declarations, their values
            bool executeSql = nameLength == 0xFFFF && BitConverter.ToUInt16(message, position + 2) == 10;
            // Of the procedures called by number, only sp_executesql is served; SQL Server also
            // runs the others, such as sp_prepexec.
            if (nameLength == 0xFFFF && !executeSql)
            {
                throw new SqlStandInException(50000, "Special procedures by number are not supported.");
            }
            string name = executeSql ? null : Encoding.Unicode.GetString(message, position + 2, nameLength * 2);
            position += executeSql ? 6 : 2 + nameLength * 2 + 2;

            List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
            while (position < message.Length && message[position] != 0x80 && message[position] != 0xFF)
            {
                int length = message[position];
                string parameter = Encoding.Unicode.GetString(message, position + 1, length * 2);
                position += 1 + length * 2 + 1;
                args.Add(new KeyValuePair<string, object>(parameter, ReadValue(message, ref position)));
            }

            int status = 0;
            WriteResults(writer, executeSql ? m_engine.ExecuteBatch((string)args[0].Value, args.GetRange(2, args.Count - 2).ToArray())
                : m_engine.ExecuteProcedure(name, args, out status), 0xFF);
            // Only the return status comes back. Output parameters get no RETURNVALUE token, so
            // their values never reach the caller as they do from SQL Server.
            writer.Write((byte)0x79);
            writer.Write(status);
            Done(writer, 0xFE, 0, 0, 0);
        }

        // Reads a parameter's TYPE_INFO and value: nvarchar or int, the types the callers pass.
        private static object ReadValue(byte[] data, ref int position)
        {
            byte type = data[position++];
            if (type == 0xE7)
            {
                int maxLength = BitConverter.ToUInt16(data, position);
                position += 7;
                byte[] bytes = maxLength == 0xFFFF ? ReadPlp(data, ref position) : ReadShortBytes(data, ref position);
                return bytes == null ? (object)DBNull.Value : Encoding.Unicode.GetString(bytes);
            }
            if (type != 0x26)
            {
                throw new SqlStandInException(50000, string.Format("Parameter type 0x{0:X2} is not supported.", type));
            }

            int length = data[position + 1];
            int start = position + 2;
            position = start + length;
            if (length == 0)
            {
                return DBNull.Value;
            }
            return length == 1 ? data[start] : length == 2 ? BitConverter.ToInt16(data, start)
                : length == 4 ? BitConverter.ToInt32(data, start) : (object)BitConverter.ToInt64(data, start);
        }

        private static byte[] ReadShortBytes(byte[] data, ref int position)
        {
            int length = BitConverter.ToUInt16(data, position);
            position += 2;
            if (length == 0xFFFF)
            {
                return null;
            }
            byte[] bytes = new byte[length];
            Buffer.BlockCopy(data, position, bytes, 0, length);
            position += length;
            return bytes;
        }

        // Reads a partially length-prefixed value: total length, then chunks up to an empty one.
        private static byte[] ReadPlp(byte[] data, ref int position)
        {
            ulong total = BitConverter.ToUInt64(data, position);
            position += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream bytes = new MemoryStream();
            for (int chunk; (chunk = BitConverter.ToInt32(data, position)) != 0; position += chunk)
            {
                position += 4;
                bytes.Write(data, position, chunk);
            }
            position += 4;
            return bytes.ToArray();
        }

        // Writes each result set and statement count, followed by a DONE token marked "more".
        private static void WriteResults(BinaryWriter writer, List<SqlResult> results, byte doneToken)
        {
            foreach (SqlResult result in results)
            {
                if (result.Names == null)
                {
                    Done(writer, doneToken, result.Count >= 0 ? 0x11 : 0x01, 0, Math.Max(result.Count, 0));
                    continue;
                }

                writer.Write((byte)0x81);
                writer.Write((ushort)result.Names.Length);
                for (int i = 0; i < result.Names.Length; i++)
                {
                    Type type = result.Types[i] = ColumnType(result.Types[i]);
                    writer.Write(0);
                    writer.Write((ushort)0x0001);
                    if (type == typeof(string))
                    {
                        writer.Write((byte)0xE7);
                        writer.Write((ushort)0xFFFF);
                        writer.Write(s_collation);
                    }
                    else
                    {
                        writer.Write((byte)0x26);
                        writer.Write((byte)ValueLength(type));
                    }
                    BVarChar(writer, result.Names[i]);
                }

                foreach (object[] row in result.Rows)
                {
                    writer.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        WriteValue(writer, result.Types[i], row[i]);
                    }
                }
                Done(writer, doneToken, 0x11, 0xC1, result.Rows.Count);
            }
        }

        // The column types sent, those the callers read: ints, and nvarchar(max) for the others.
        private static Type ColumnType(Type type)
        {
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
            {
                return type;
            }
            return typeof(string);
        }

        private static int ValueLength(Type type)
        {
            return type == typeof(byte) ? 1 : type == typeof(short) ? 2 : type == typeof(int) ? 4 : 8;
        }

        private static void WriteValue(BinaryWriter writer, Type type, object value)
        {
            if (type == typeof(string))
            {
                if (value is DBNull)
                {
                    writer.Write(ulong.MaxValue);
                    return;
                }
                byte[] bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                writer.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                writer.Write(0);
                return;
            }

            if (value is DBNull)
            {
                writer.Write((byte)0);
                return;
            }
            value = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            writer.Write((byte)ValueLength(type));
            writer.Write(type == typeof(byte) ? new byte[] { (byte)value } : type == typeof(short) ? BitConverter.GetBytes((short)value)
                : type == typeof(int) ? BitConverter.GetBytes((int)value) : BitConverter.GetBytes((long)value));
        }

        private static void Error(BinaryWriter writer, Exception e)
        {
            SqlStandInException error = e as SqlStandInException;
            Token(writer, 0xAA, w =>
            {
                w.Write(error == null ? 50000 : error.Number);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                BVarChar(w, "SqlServer stand-in");
                BVarChar(w, string.Empty);
                w.Write(1);
            });
        }

        private static void Done(BinaryWriter writer, byte token, int status, int command, long count)
        {
            writer.Write(token);
            writer.Write((ushort)status);
            writer.Write((ushort)command);
            writer.Write(count);
        }

        // Writes a token followed by the length of its content.
        private static void Token(BinaryWriter writer, byte token, Action<BinaryWriter> content)
        {
            BinaryWriter body = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            content(body);
            byte[] bytes = ((MemoryStream)body.BaseStream).ToArray();
            writer.Write(token);
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        private static void BVarChar(BinaryWriter writer, string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
