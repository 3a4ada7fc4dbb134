/*
 * Writes a vector, a vector array and a long array through XML.SaveXML inside a Block element,
 * then reads them back with the matching loaders. It also checks that Zip compresses a string and
 * restores it unchanged.
 */
using System.IO;
using System.Xml;
using SharpDX;
using TorraVia.Utils;
using Xunit;

namespace TorraVia.Tests.Utils
{
	public class XmlZipTests
	{
		[Fact]
		public void SavedAttributesLoadBack()
		{
			StringWriter text = new StringWriter();
			using (XmlTextWriter writer = new XmlTextWriter(text))
			{
				writer.WriteStartElement("Block");
				XML.SaveXML("Centre", new Vector3(1.5f, -2f, 3.25f), writer);
				XML.SaveXML("Corners", new[] { new Vector3(0, 0, 0), new Vector3(4, 5, 6) }, writer);
				// 12345678901 is beyond the int range, so this checks that the long array keeps
				// 64-bit values.
				XML.SaveXML("Ids", new long[] { 7, 12345678901 }, writer);
				writer.WriteEndElement();
			}

			XmlReader reader = XmlReader.Create(new StringReader(text.ToString()));
			// MoveToContent places the reader on the Block element, where the loaders look for the
			// saved names.
			reader.MoveToContent();
			Assert.Equal(new Vector3(1.5f, -2f, 3.25f), XML.LoadXMLVector("Centre", reader));
			Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(4, 5, 6) }, XML.LoadXMLVectorArray("Corners", reader));
			Assert.Equal(new long[] { 7, 12345678901 }, XML.LoadXMLLongArray("Ids", reader));
			// The Y component of the saved vector can be read alone under the name "Centre.Y".
			Assert.Equal(-2.0, XML.LoadDouble("Centre.Y", 9.0, reader));
			// A name that was never saved gives back the supplied default of 9.0.
			Assert.Equal(9.0, XML.LoadDouble("Missing", 9.0, reader));
		}

		[Fact]
		public void ZipRoundTripsText()
		{
			// The run of 1000 repeated characters makes the text compressible, and ß and € check
			// that non-ASCII characters survive the round trip.
			string s = new string('x', 1000) + " Straße €";
			string packed = Zip.Compress(s);
			Assert.True(packed.Length < s.Length);
			Assert.Equal(s, Zip.Decompress(packed));
		}
	}
}
