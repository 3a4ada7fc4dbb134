// Stand-in for SharpDX.Direct3D9's Effect and EffectHandle (D3DX effects). The effect source is read
// for its technique names only; nothing is compiled or drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SharpDX.Direct3D9
{
	public class EffectHandle
	{
		private readonly string name;

		private EffectHandle(string name)
		{
			this.name = name;
		}

		public static implicit operator EffectHandle(string name)
		{
			return new EffectHandle(name);
		}

		public override string ToString()
		{
			return name;
		}
	}

	public class Effect : DisposeBase
	{
		private readonly HashSet<string> techniques;
		private EffectHandle technique;

		private Effect(HashSet<string> techniques)
		{
			this.techniques = techniques;
		}

		/// <summary>Reads the effect source; one without a technique does not compile.</summary>
		public static Effect FromStream(Device device, Stream stream, ShaderFlags flags)
		{
			if (device == null || stream == null)
				throw new ArgumentNullException(device == null ? nameof(device) : nameof(stream));
			string source = new StreamReader(stream).ReadToEnd();
			HashSet<string> names = new HashSet<string>();
			foreach (Match match in Regex.Matches(source, @"\btechnique\s+(\w+)"))
				names.Add(match.Groups[1].Value);
			if (names.Count == 0)
				throw new SharpDXException("Direct3D9: effect has no technique");
			return new Effect(names);
		}

		/// <summary>Only a technique the effect holds can be set.</summary>
		public EffectHandle Technique
		{
			get { return technique; }
			set
			{
				if (value == null || !techniques.Contains(value.ToString()))
					throw new SharpDXException("Direct3D9: no technique " + value);
				technique = value;
			}
		}

		public int Begin()
		{
			return Begin(FX.None);
		}

		/// <summary>The number of passes: one per technique.</summary>
		public int Begin(FX flags)
		{
			return 1;
		}

		public void BeginPass(int pass) { }

		public void EndPass() { }

		public void End() { }

		public void CommitChanges() { }

		public void OnLostDevice() { }

		public void OnResetDevice() { }

		public void SetValue<T>(EffectHandle parameter, T value) where T : struct { }

		public void SetValue<T>(EffectHandle parameter, T[] values) where T : struct { }

		public void SetTexture(EffectHandle parameter, BaseTexture texture) { }

		protected override void Dispose(bool disposing) { }
	}
}
