/*
 * Checks the PHP serialize text for one entry, then a three-entry round trip whose values must
 * come back equal by key.
 */
using System.Collections;
using TorraVia.Authentication.Net;
using Xunit;

namespace TorraVia.Tests.Authentication
{
	public class PHPSerializerTests
	{
		[Fact]
		public void WritesAndReadsBackAHashtable()
		{
			PHPSerializer serializer = new PHPSerializer();
			// String lengths count UTF-8 bytes, as PHP does.
			Assert.Equal("a:1:{s:4:\"Name\";s:4:\"Zoë\";}", serializer.Serialize(new Hashtable { { "Name", "Zoë" } }));

			Hashtable sent = new Hashtable { { "Name", "Zoë Müller" }, { "DaysToAuthorize", 30 }, { "ResultIndex", "0" } };
			Hashtable read = (Hashtable)serializer.Deserialize(serializer.Serialize(sent));
			// Equal on objects also needs the int 30 to come back as an int.
			Assert.Equal(3, read.Count);
			foreach (DictionaryEntry entry in sent)
				Assert.Equal(entry.Value, read[entry.Key]);
		}
	}
}
