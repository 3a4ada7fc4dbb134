namespace TorraVia.Authentication.Net
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Writes and reads PHP's serialize() format, the form the activation server exchanges:
    /// arrays (as Hashtable), strings, integers, doubles, booleans and null.
    /// </summary>
    public class PHPSerializer
    {
        private byte[] input;
        private int position;

        public string Serialize(object value)
        {
            StringBuilder output = new StringBuilder();
            this.Write(output, value);
            return output.ToString();
        }

        private void Write(StringBuilder output, object value)
        {
            if (value == null)
                output.Append("N;");
            else if (value is bool)
                output.Append((bool)value ? "b:1;" : "b:0;");
            else if (value is int || value is long)
                output.Append("i:").Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append(';');
            else if (value is double)
                output.Append("d:").Append(((double)value).ToString("R", CultureInfo.InvariantCulture)).Append(';');
            else if (value is IDictionary)
            {
                IDictionary dictionary = (IDictionary)value;
                output.Append("a:").Append(dictionary.Count).Append(":{");
                foreach (DictionaryEntry entry in dictionary)
                {
                    this.Write(output, entry.Key is int ? entry.Key : entry.Key.ToString());
                    this.Write(output, entry.Value);
                }
                output.Append('}');
            }
            else
            {
                // The length counts UTF-8 bytes, as PHP does.
                string text = value.ToString();
                output.Append("s:").Append(Encoding.UTF8.GetByteCount(text)).Append(":\"").Append(text).Append("\";");
            }
        }

        /// <summary>Reads one serialized value: an array becomes a Hashtable.</summary>
        public object Deserialize(string serialized)
        {
            this.input = Encoding.UTF8.GetBytes(serialized);
            this.position = 0;
            return this.Read();
        }

        private object Read()
        {
            char type = (char)this.input[this.position];
            if (type == 'N')
            {
                this.position += 2;
                return null;
            }
            this.position += 2;
            switch (type)
            {
                case 'b':
                    return this.ReadUntil(';') == "1";
                case 'i':
                    return int.Parse(this.ReadUntil(';'), CultureInfo.InvariantCulture);
                case 'd':
                    return double.Parse(this.ReadUntil(';'), CultureInfo.InvariantCulture);
                case 's':
                    int length = int.Parse(this.ReadUntil(':'), CultureInfo.InvariantCulture);
                    string text = Encoding.UTF8.GetString(this.input, this.position + 1, length);
                    this.position += length + 3;
                    return text;
                case 'a':
                    int count = int.Parse(this.ReadUntil(':'), CultureInfo.InvariantCulture);
                    Hashtable table = new Hashtable();
                    this.position++;
                    for (int i = 0; i < count; i++)
                    {
                        object key = this.Read();
                        table[key] = this.Read();
                    }
                    this.position++;
                    return table;
                default:
                    throw new FormatException("Unknown PHP serialized type '" + type + "' at " + (this.position - 2));
            }
        }

        private string ReadUntil(char end)
        {
            int start = this.position;
            while (this.input[this.position] != end)
                this.position++;
            this.position++;
            return Encoding.ASCII.GetString(this.input, start, this.position - start - 1);
        }
    }
}
