// Stands in for Pathfinding.Ionic.Zip / Pathfinding.Ionic.Zlib, the copy of DotNetZip that ships
// inside A* Pathfinding: thin wrappers handing on to the DotNetZip package (Ionic.Zip, Ionic.Zlib).
// Password zips use DotNetZip's default ZipCrypto encryption.
using System.IO;
using System.Text;

namespace Pathfinding.Ionic.Zlib
{
	public enum CompressionLevel
	{
		None = 0,
		Level0 = 0,
		BestSpeed = 1,
		Level1 = 1,
		Level2 = 2,
		Level3 = 3,
		Level4 = 4,
		Level5 = 5,
		Default = 6,
		Level6 = 6,
		Level7 = 7,
		Level8 = 8,
		BestCompression = 9,
		Level9 = 9,
	}
}

namespace Pathfinding.Ionic.Zip
{
	using Pathfinding.Ionic.Zlib;

	public enum Zip64Option
	{
		Default = 0,
		Never = 0,
		AsNecessary = 1,
		Always = 2,
	}

	/// <summary>One entry of a zip being read or written.</summary>
	public class ZipEntry
	{
		readonly global::Ionic.Zip.ZipEntry entry;

		internal ZipEntry(global::Ionic.Zip.ZipEntry entry)
		{
			this.entry = entry;
		}

		internal static ZipEntry Wrap(global::Ionic.Zip.ZipEntry entry)
		{
			return entry == null ? null : new ZipEntry(entry);
		}

		public string FileName
		{
			get { return entry.FileName; }
		}
	}

	static class CodePages
	{
		/// <summary>DotNetZip needs the IBM437 code page, which .NET provides only once
		/// CodePagesEncodingProvider is registered; the static constructor runs once.</summary>
		static CodePages()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		internal static void Register() { }
	}

	/// <summary>Reads the entries of a zip stream one after another; Read returns the current
	/// entry's data.</summary>
	public class ZipInputStream : global::Ionic.Zip.ZipInputStream
	{
		static ZipInputStream()
		{
			CodePages.Register();
		}

		public ZipInputStream(Stream stream) : base(stream) { }

		public new ZipEntry GetNextEntry()
		{
			return ZipEntry.Wrap(base.GetNextEntry());
		}
	}

	/// <summary>Writes a zip to a stream: PutNextEntry starts an entry, Write fills it, Close
	/// finishes the archive.</summary>
	public class ZipOutputStream : global::Ionic.Zip.ZipOutputStream
	{
		static ZipOutputStream()
		{
			CodePages.Register();
		}

		public ZipOutputStream(Stream stream) : base(stream) { }

		public new CompressionLevel CompressionLevel
		{
			get { return (CompressionLevel)base.CompressionLevel; }
			set { base.CompressionLevel = (global::Ionic.Zlib.CompressionLevel)value; }
		}

		public new Zip64Option EnableZip64
		{
			get { return (Zip64Option)base.EnableZip64; }
			set { base.EnableZip64 = (global::Ionic.Zip.Zip64Option)value; }
		}

		public new ZipEntry PutNextEntry(string entryName)
		{
			return ZipEntry.Wrap(base.PutNextEntry(entryName));
		}
	}
}
