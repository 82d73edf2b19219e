using System;
using System.Collections;
using System.IO;
using System.Text;

namespace EvbeDex.Common.TNEF
{
	/// <summary>
	/// Reads the attachments out of a TNEF stream, the winmail.dat that Outlook sends in place of
	/// ordinary MIME attachments.
	/// </summary>
	public class TnefFile
	{
		private const uint Signature = 0x223E9F78;
		private const byte LevelAttachment = 2;

		// Attribute ids (the low word of an attribute tag)
		private const int AttAttachData = 0x800F;
		private const int AttAttachTitle = 0x8010;
		private const int AttAttachRenddata = 0x9002;
		private const int AttAttachment = 0x9005;
		private const int AttOemCodepage = 0x9007;

		// MAPI property PR_ATTACH_LONG_FILENAME
		private const int PrAttachLongFilename = 0x3707;

		public TnefAttachment[] Attachments = new TnefAttachment[0];

		/// <summary>
		/// Parses a TNEF stream. Data that is not TNEF, or is cut short, throws FormatException.
		/// </summary>
		public static TnefFile ParseFromWinmailData(byte[] data)
		{
			if (data == null)
				throw new FormatException("Not a TNEF stream.");

			ArrayList attachments = new ArrayList();
			Encoding encoding = Encoding.Default;
			BinaryReader reader = new BinaryReader(new MemoryStream(data));
			try
			{
				if (reader.ReadUInt32() != Signature)
					throw new FormatException("Not a TNEF stream.");
				reader.ReadUInt16(); // legacy key

				TnefAttachment current = null;
				while (reader.BaseStream.Position < data.Length)
				{
					byte level = reader.ReadByte();
					int id = (int)(reader.ReadUInt32() & 0xFFFF);
					int length = reader.ReadInt32();
					if (length < 0 || length > data.Length - reader.BaseStream.Position)
						throw new FormatException("The TNEF stream is cut short.");
					byte[] value = reader.ReadBytes(length);
					reader.ReadUInt16(); // checksum

					if (level != LevelAttachment)
					{
						// Strings in the stream are in the sender's code page
						if (id == AttOemCodepage && length >= 4)
						{
							try { encoding = Encoding.GetEncoding(BitConverter.ToInt32(value, 0)); }
							catch { }
						}
						continue;
					}

					// Each attachment starts with its rendering data
					if (id == AttAttachRenddata || current == null)
					{
						current = new TnefAttachment();
						attachments.Add(current);
					}

					if (id == AttAttachData)
					{
						current.Data = value;
					}
					else if (id == AttAttachTitle)
					{
						// The title may be a short 8.3 name: a long file name wins
						if (current.FileName.Length == 0)
							current.FileName = encoding.GetString(value).TrimEnd('\0');
					}
					else if (id == AttAttachment)
					{
						string longName = GetLongFileName(value, encoding);
						if (longName != null && longName.Length > 0)
							current.FileName = longName;
					}
				}
			}
			catch (EndOfStreamException)
			{
				throw new FormatException("The TNEF stream is cut short.");
			}

			TnefFile file = new TnefFile();
			file.Attachments = (TnefAttachment[])attachments.ToArray(typeof(TnefAttachment));
			return file;
		}

		/// <summary>
		/// Finds PR_ATTACH_LONG_FILENAME in an attachment's MAPI property block; null when it is
		/// absent or the block cannot be walked.
		/// </summary>
		private static string GetLongFileName(byte[] props, Encoding encoding)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(props));
			try
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					int type = reader.ReadUInt16();
					int id = reader.ReadUInt16();
					if (id >= 0x8000)
					{
						// Named property: property set GUID, then a number or a name
						reader.ReadBytes(16);
						if (reader.ReadInt32() == 0)
							reader.ReadInt32();
						else
							reader.ReadBytes(Pad(reader.ReadInt32()));
					}

					bool multiValued = (type & 0x1000) != 0;
					type &= 0x0FFF;
					bool variableSize = (type == 0x001E || type == 0x001F || type == 0x0102 || type == 0x000D);
					int values = (multiValued || variableSize) ? reader.ReadInt32() : 1;

					for (int v = 0; v < values; v++)
					{
						int size;
						switch (type)
						{
							case 0x0002: case 0x0003: case 0x0004: case 0x000A: case 0x000B:
								size = 4;
								break;
							case 0x0005: case 0x0006: case 0x0007: case 0x0014: case 0x0040:
								size = 8;
								break;
							case 0x0048:
								size = 16;
								break;
							case 0x001E: case 0x001F: case 0x0102: case 0x000D:
								size = reader.ReadInt32();
								break;
							default:
								// Unknown type: the size of what follows is unknown
								return null;
						}

						byte[] value = reader.ReadBytes(Pad(size));
						if (id == PrAttachLongFilename && v == 0)
						{
							if (type == 0x001F)
								return Encoding.Unicode.GetString(value, 0, size).TrimEnd('\0');
							if (type == 0x001E)
								return encoding.GetString(value, 0, size).TrimEnd('\0');
						}
					}
				}
			}
			catch (EndOfStreamException)
			{
			}
			catch (ArgumentException)
			{
			}
			return null;
		}

		private static int Pad(int size)
		{
			return (size + 3) & ~3;
		}
	}
}
