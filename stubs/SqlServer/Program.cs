// STAND-IN: a small replacement for SQL Server, written for this project. It speaks the TDS
// protocol that Mono's System.Data.SqlClient sends (PRELOGIN, LOGIN7 without encryption, RPC
// calls, sp_executesql, SQL batches and transaction requests) and hands every call on to
// PostgreSQL through Npgsql, where the services' procedures live as functions.
//
// How a call maps onto a PostgreSQL function (the procedures of all services follow it):
// - The procedure "Name", "dbo.[Name]" or "dbo.Name", in any letter case, is the function name
//   (lower case). A text command "Exec Name @A, @B" (sent by SqlClient through sp_executesql) calls
//   the same function with the parameters it names. Any other text runs in PostgreSQL as it is,
//   each @Name in it taking that parameter's value.
// - Input parameters are passed by name without the "@": @UserName becomes username => value.
//   Output-only parameters and the return value are not passed.
// - The function returns a table. Its column "return_value" is the return status (@RETURN_VALUE);
//   a column named like an output parameter ("key" for @Key) is that parameter's value; both are
//   read from the first row. All other columns are the result rows; a row whose other columns are
//   all NULL is not sent, so a function can give a return status with no rows.
// - A PostgreSQL error comes back as a SQL error (number 50000, severity 16).
// Usage: SqlServer <port> <Npgsql connection string>; it listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
	class Param
	{
		public string Name;
		public byte Type;
		public bool Output;
		public object Value;
	}

	class Session
	{
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		const int PacketSize = 4096;

		readonly NetworkStream stream;
		readonly string postgres;
		NpgsqlConnection db;
		NpgsqlTransaction transaction;
		long transactionId;

		public Session(TcpClient client, string postgres)
		{
			stream = client.GetStream();
			this.postgres = postgres;
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] message;
				while ((message = ReadMessage(out type)) != null)
				{
					MemoryStream reply = new MemoryStream();
					BinaryWriter w = new BinaryWriter(reply);
					switch (type)
					{
						case 0x12: PreLogin(w); break;
						case 0x10: Login(w); break;
						case 0x03: Rpc(message, w); break;
						case 0x01: Batch(message, w); break;
						case 0x0E: TransactionRequest(message, w); break;
						case 0x06: Done(w, 0xFD, 0x20, 0); break;
						default: Error(w, "Unsupported request " + type); Done(w, 0xFD, 0x02, 0); break;
					}
					Send(reply.ToArray());
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				if (db != null)
					db.Dispose();
				stream.Dispose();
			}
		}

		byte[] ReadMessage(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			while (true)
			{
				if (!ReadFully(header))
					return null;
				type = header[0];
				int length = (header[2] << 8) | header[3];
				byte[] body = new byte[length - 8];
				if (!ReadFully(body))
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		bool ReadFully(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n == 0)
					return false;
				read += n;
			}
			return true;
		}

		void Send(byte[] data)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int size = Math.Min(PacketSize - 8, data.Length - offset);
				bool last = offset + size == data.Length;
				byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetId++, 0 };
				stream.Write(header, 0, 8);
				stream.Write(data, offset, size);
				offset += size;
			}
			while (offset < data.Length);
			stream.Flush();
		}

		void PreLogin(BinaryWriter w)
		{
			// VERSION, ENCRYPTION (not supported), INSTOPT, MARS, then the terminator.
			byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
			byte[] tokens = { 0, 1, 2, 4 };
			int offset = tokens.Length * 5 + 1;
			for (int i = 0; i < tokens.Length; i++)
			{
				w.Write(tokens[i]);
				WriteBigEndian(w, (ushort)offset);
				WriteBigEndian(w, (ushort)options[i].Length);
				offset += options[i].Length;
			}
			w.Write((byte)0xFF);
			foreach (byte[] option in options)
				w.Write(option);
		}

		/// <summary>
		/// The LOGIN7 message is never read, so any user name, password and Initial Catalog are
		/// accepted and the database reported is always lansara, whereas SQL Server checks the
		/// credentials and switches to the requested database.
		/// </summary>
		void Login(BinaryWriter w)
		{
			EnvChange(w, 1, Unicode("lansara"), Unicode("master"), true);
			EnvChange(w, 7, Collation, new byte[0], false);
			// The packet size is fixed at 4096 whatever the client asked for in LOGIN7, unlike SQL
			// Server, which can agree on another size.
			EnvChange(w, 4, Unicode(PacketSize.ToString()), Unicode(PacketSize.ToString()), true);
			byte[] program = Unicode("SqlServer stand-in");
			w.Write((byte)0xAD);
			w.Write((ushort)(1 + 4 + 1 + program.Length + 4));
			w.Write((byte)1);
			w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			w.Write((byte)(program.Length / 2));
			w.Write(program);
			w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
			Done(w, 0xFD, 0, 0);
		}

		void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue, bool unicode)
		{
			w.Write((byte)0xE3);
			w.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
			w.Write(type);
			w.Write((byte)(unicode ? newValue.Length / 2 : newValue.Length));
			w.Write(newValue);
			w.Write((byte)(unicode ? oldValue.Length / 2 : oldValue.Length));
			w.Write(oldValue);
		}

		/// <summary>
		/// Only begin (5), commit (7) and rollback (8) act. The isolation level and transaction
		/// name of a begin are ignored, and other requests, such as save points, just get a DONE,
		/// whereas SQL Server carries them out.
		/// </summary>
		void TransactionRequest(byte[] message, BinaryWriter w)
		{
			int pos = (int)BitConverter.ToUInt32(message, 0);
			ushort request = BitConverter.ToUInt16(message, pos);
			byte[] descriptor = BitConverter.GetBytes(transactionId);
			if (request == 5)
			{
				transaction = Connection().BeginTransaction();
				descriptor = BitConverter.GetBytes(++transactionId);
				EnvChange(w, 8, descriptor, new byte[0], false);
			}
			else if (request == 7 || request == 8)
			{
				if (transaction != null)
				{
					if (request == 7)
						transaction.Commit();
					else
						transaction.Rollback();
					transaction.Dispose();
					transaction = null;
				}
				EnvChange(w, (byte)(request == 7 ? 9 : 10), new byte[0], descriptor, false);
			}
			Done(w, 0xFD, 0, 0);
		}

		NpgsqlConnection Connection()
		{
			if (db == null)
			{
				db = new NpgsqlConnection(postgres);
				db.Open();
			}
			return db;
		}

		void Batch(byte[] message, BinaryWriter w)
		{
			int pos = (int)BitConverter.ToUInt32(message, 0);
			string text = Encoding.Unicode.GetString(message, pos, message.Length - pos);
			Execute(text, new List<Param>(), w, 0xFD);
		}

		void Rpc(byte[] message, BinaryWriter w)
		{
			int pos = (int)BitConverter.ToUInt32(message, 0);
			ushort nameLength = BitConverter.ToUInt16(message, pos);
			pos += 2;
			string name;
			if (nameLength == 0xFFFF)
			{
				// Of the numbered system procedures only id 10, sp_executesql, is recognised; any
				// other id, which SQL Server would run, becomes a call to a PostgreSQL function
				// named unknown.
				name = BitConverter.ToUInt16(message, pos) == 10 ? "sp_executesql" : "unknown";
				pos += 2;
			}
			else
			{
				name = Encoding.Unicode.GetString(message, pos, nameLength * 2);
				pos += nameLength * 2;
			}
			pos += 2;
			List<Param> parameters = new List<Param>();
			// Parsing stops at the first batch separator, so further RPC calls sent in the same
			// message are never run, unlike SQL Server, which runs each of them.
			while (pos < message.Length && message[pos] != 0x80 && message[pos] != 0xFF)
				parameters.Add(ReadParam(message, ref pos));

			if (name == "sp_executesql")
			{
				string statement = (string)parameters[0].Value;
				parameters.RemoveRange(0, Math.Min(2, parameters.Count));
				Execute(statement, parameters, w, 0xFE);
			}
			else
				Call(name, null, parameters, w);
		}

		void Execute(string text, List<Param> parameters, BinaryWriter w, byte done)
		{
			Match exec = Regex.Match(text, @"^\s*exec(ute)?\s+([\w\.\[\]]+)\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (exec.Success)
			{
				List<string[]> arguments = new List<string[]>();
				foreach (string argument in exec.Groups[3].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] parts = argument.Split('=');
					string source = parts[parts.Length - 1].Trim();
					arguments.Add(new[] { parts[0].Trim(), source });
				}
				Call(exec.Groups[2].Value, arguments, parameters, w, done);
				return;
			}
			try
			{
				NpgsqlCommand command = new NpgsqlCommand();
				command.CommandText = Regex.Replace(text, @"@\w+", delegate(Match name)
				{
					command.Parameters.Add(ToNpgsql(parameters.Find(x => string.Equals(x.Name, name.Value, StringComparison.OrdinalIgnoreCase))));
					return "$" + command.Parameters.Count;
				});
				command.Connection = Connection();
				using (command)
				using (NpgsqlDataReader reader = command.ExecuteReader())
					Rows(reader, new HashSet<string>(), w, null);
				Done(w, done, 0, 0);
			}
			catch (PostgresException e)
			{
				Error(w, e.MessageText);
				Done(w, done, 0x02, 0);
			}
		}

		void Call(string procedure, List<string[]> arguments, List<Param> parameters, BinaryWriter w, byte done = 0xFE)
		{
			string function = Clean(procedure.Substring(procedure.LastIndexOf('.') + 1));
			if (arguments == null)
			{
				// Every parameter flagged as output is left out, so a value sent in an
				// input/output parameter never reaches the function, whereas SQL Server passes it
				// in.
				arguments = new List<string[]>();
				foreach (Param p in parameters)
					if (!p.Output)
						arguments.Add(new[] { p.Name, p.Name });
			}
			Dictionary<string, object> outputs = new Dictionary<string, object>();
			HashSet<string> special = new HashSet<string> { "return_value" };
			foreach (Param p in parameters)
				if (p.Output)
					special.Add(Clean(p.Name));
			try
			{
				using (NpgsqlCommand command = new NpgsqlCommand())
				{
					StringBuilder sql = new StringBuilder("select * from " + function + "(");
					for (int i = 0; i < arguments.Count; i++)
					{
						Param p = parameters.Find(x => string.Equals(x.Name, arguments[i][1], StringComparison.OrdinalIgnoreCase));
						sql.Append((i > 0 ? ", " : "") + "\"" + Clean(arguments[i][0]) + "\" => $" + (i + 1));
						command.Parameters.Add(ToNpgsql(p));
					}
					command.CommandText = sql.Append(")").ToString();
					command.Connection = Connection();
					using (NpgsqlDataReader reader = command.ExecuteReader())
						Rows(reader, special, w, outputs);
				}
			}
			catch (PostgresException e)
			{
				Error(w, e.MessageText);
				Done(w, done, 0x02, 0);
				return;
			}
			object status;
			w.Write((byte)0x79);
			w.Write(outputs.TryGetValue("return_value", out status) && status is int ? (int)status : 0);
			ushort ordinal = 0;
			foreach (Param p in parameters)
			{
				if (!p.Output)
					continue;
				object value;
				outputs.TryGetValue(Clean(p.Name), out value);
				byte[] name = Unicode(p.Name);
				w.Write((byte)0xAC);
				w.Write(ordinal++);
				w.Write((byte)(name.Length / 2));
				w.Write(name);
				w.Write((byte)1);
				w.Write(0);
				w.Write((ushort)0);
				WriteValue(w, value, p.Type, true);
			}
			Done(w, done, 0, 0);
		}

		static string Clean(string name)
		{
			return Regex.Replace(name, @"[^\w]", "").ToLowerInvariant();
		}

		void Rows(NpgsqlDataReader reader, HashSet<string> special, BinaryWriter w, Dictionary<string, object> outputs)
		{
			List<int> columns = new List<int>();
			for (int i = 0; i < reader.FieldCount; i++)
				if (!special.Contains(reader.GetName(i).ToLowerInvariant()))
					columns.Add(i);
			byte[] types = new byte[reader.FieldCount];
			for (int i = 0; i < reader.FieldCount; i++)
				types[i] = TdsType(reader.GetFieldType(i));
			if (columns.Count > 0)
			{
				w.Write((byte)0x81);
				w.Write((ushort)columns.Count);
				foreach (int i in columns)
				{
					w.Write(0);
					w.Write((ushort)0x0001);
					WriteTypeInfo(w, types[i], reader.GetFieldType(i) == typeof(long) ? (object)0L : null);
					byte[] name = Unicode(reader.GetName(i));
					w.Write((byte)(name.Length / 2));
					w.Write(name);
				}
			}
			long count = 0;
			bool first = true;
			while (reader.Read())
			{
				if (first && outputs != null)
					for (int i = 0; i < reader.FieldCount; i++)
						if (special.Contains(reader.GetName(i).ToLowerInvariant()))
							outputs[reader.GetName(i).ToLowerInvariant()] = reader.IsDBNull(i) ? null : Normalize(reader.GetValue(i));
				first = false;
				if (columns.Count == 0 || columns.TrueForAll(i => reader.IsDBNull(i)))
					continue;
				w.Write((byte)0xD1);
				foreach (int i in columns)
					WriteValue(w, reader.IsDBNull(i) ? null : Normalize(reader.GetValue(i)), types[i], false);
				count++;
			}
			if (columns.Count > 0)
				Done(w, 0xFF, 0x10, count);
		}

		static object Normalize(object value)
		{
			if (value is short)
				return (int)(short)value;
			return value;
		}

		static byte TdsType(Type type)
		{
			if (type == typeof(int) || type == typeof(short) || type == typeof(long))
				return 0x26;
			if (type == typeof(byte[]))
				return 0xA5;
			if (type == typeof(Guid))
				return 0x24;
			// Every other column type, such as dates, booleans or decimals, is sent as nvarchar
			// text made by Convert.ToString, where SQL Server would send a typed value.
			return 0xE7;
		}

		void WriteTypeInfo(BinaryWriter w, byte type, object value = null)
		{
			w.Write(type);
			switch (type)
			{
				case 0x26: w.Write((byte)(value is long ? 8 : 4)); break;
				case 0x24: w.Write((byte)16); break;
				case 0xA5: w.Write((ushort)0xFFFF); break;
				default: w.Write((ushort)0xFFFF); w.Write(Collation); break;
			}
		}

		// Writes a value of a result column (its type already in COLMETADATA) or, with typeInfo,
		// of an output parameter preceded by its own TYPE_INFO.
		void WriteValue(BinaryWriter w, object value, byte type, bool typeInfo)
		{
			if (typeInfo)
			{
				if (value != null)
					type = TdsType(value.GetType());
				else if (type != 0x26 && type != 0x24 && type != 0xA5)
					type = 0xE7;
				WriteTypeInfo(w, type, value);
			}
			switch (type)
			{
				case 0x26:
					if (value == null)
						w.Write((byte)0);
					else if (value is long)
					{
						w.Write((byte)8);
						w.Write((long)value);
					}
					else
					{
						w.Write((byte)4);
						w.Write((int)value);
					}
					break;
				case 0x24:
					w.Write((byte)(value == null ? 0 : 16));
					if (value != null)
						w.Write(((Guid)value).ToByteArray());
					break;
				default:
					byte[] data = value == null ? null : value as byte[] ?? Unicode(Convert.ToString(value));
					if (data == null)
					{
						w.Write(ulong.MaxValue);
						break;
					}
					w.Write((ulong)data.Length);
					if (data.Length > 0)
					{
						w.Write(data.Length);
						w.Write(data);
					}
					w.Write(0);
					break;
			}
		}

		static Param ReadParam(byte[] m, ref int pos)
		{
			Param p = new Param();
			int nameLength = m[pos++];
			p.Name = Encoding.Unicode.GetString(m, pos, nameLength * 2);
			pos += nameLength * 2;
			p.Output = (m[pos++] & 0x01) != 0;
			p.Type = m[pos++];
			switch (p.Type)
			{
				case 0x26:
				case 0x24:
				{
					pos++;
					int length = m[pos++];
					byte[] data = new byte[length];
					Array.Copy(m, pos, data, 0, length);
					pos += length;
					if (length == 0)
						p.Value = null;
					else if (p.Type == 0x24)
						p.Value = new Guid(data);
					else if (length == 8)
						p.Value = BitConverter.ToInt64(data, 0);
					else
						p.Value = BitConverter.ToInt32(data, 0);
					break;
				}
				case 0xE7:
				case 0xEF:
				case 0xA5:
				case 0xAD:
				{
					ushort max = BitConverter.ToUInt16(m, pos);
					pos += 2;
					bool text = p.Type == 0xE7 || p.Type == 0xEF;
					if (text)
						pos += 5;
					byte[] data;
					if (max == 0xFFFF)
						data = ReadPlp(m, ref pos);
					else
					{
						ushort length = BitConverter.ToUInt16(m, pos);
						pos += 2;
						data = null;
						if (length != 0xFFFF)
						{
							data = new byte[length];
							Array.Copy(m, pos, data, 0, length);
							pos += length;
						}
					}
					if (data == null)
						p.Value = null;
					else if (text)
						p.Value = Encoding.Unicode.GetString(data);
					else
						p.Value = data;
					break;
				}
				default:
					// Types other than intn, uniqueidentifier, nvarchar, nchar, varbinary and
					// binary end here. Run catches the IOException and closes the connection,
					// where SQL Server would accept the type or return an error message.
					throw new IOException("Unsupported parameter type " + p.Type);
			}
			return p;
		}

		static byte[] ReadPlp(byte[] m, ref int pos)
		{
			ulong total = BitConverter.ToUInt64(m, pos);
			pos += 8;
			if (total == ulong.MaxValue)
				return null;
			MemoryStream data = new MemoryStream();
			while (true)
			{
				int chunk = (int)BitConverter.ToUInt32(m, pos);
				pos += 4;
				if (chunk == 0)
					return data.ToArray();
				data.Write(m, pos, chunk);
				pos += chunk;
			}
		}

		static NpgsqlParameter ToNpgsql(Param p)
		{
			NpgsqlParameter parameter = new NpgsqlParameter();
			object value = p == null ? null : p.Value;
			byte type = p == null ? (byte)0xE7 : p.Type;
			switch (type)
			{
				case 0x26: parameter.NpgsqlDbType = value is long ? NpgsqlDbType.Bigint : NpgsqlDbType.Integer; break;
				case 0x24: parameter.NpgsqlDbType = NpgsqlDbType.Uuid; break;
				case 0xA5:
				case 0xAD: parameter.NpgsqlDbType = NpgsqlDbType.Bytea; break;
				default: parameter.NpgsqlDbType = NpgsqlDbType.Text; break;
			}
			if (value is string && p.Type == 0xEF)
				value = ((string)value).TrimEnd();
			parameter.Value = value ?? DBNull.Value;
			return parameter;
		}

		void Error(BinaryWriter w, string message)
		{
			byte[] text = Unicode(message);
			byte[] server = Unicode("SqlServer");
			w.Write((byte)0xAA);
			w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
			w.Write(50000);
			w.Write((byte)1);
			w.Write((byte)16);
			w.Write((ushort)(text.Length / 2));
			w.Write(text);
			w.Write((byte)(server.Length / 2));
			w.Write(server);
			w.Write((byte)0);
			w.Write(0);
		}

		static void Done(BinaryWriter w, byte token, ushort status, long count)
		{
			w.Write(token);
			w.Write(status);
			w.Write((ushort)0);
			w.Write(count);
		}

		static void WriteBigEndian(BinaryWriter w, ushort value)
		{
			w.Write((byte)(value >> 8));
			w.Write((byte)value);
		}

		static byte[] Unicode(string s)
		{
			return Encoding.Unicode.GetBytes(s);
		}
	}

	static class Program
	{
		static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + args[0]);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Task.Run(() => new Session(client, args[1]).Run());
			}
		}
	}
}
