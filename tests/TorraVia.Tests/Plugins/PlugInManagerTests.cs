/*
 * Checks that the plugin manager finds plugin classes in assemblies in a folder, serves one shared
 * instance for every type a plugin names, and ignores assemblies that hold no plugin. Each test
 * compiles C# source into a DLL in its own temporary folder, points the static PlugInPath there,
 * builds a PluginManagerInstance and checks what its Manager offers. TestPluginBase keeps static
 * state that every derived plugin shares, so the constructor resets it before each test. Dispose
 * puts the saved path back and removes the folder.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using TorraVia.PluginManager;
using Xunit;

namespace TorraVia.Tests.Plugins
{
	public class PlugInManagerTests : IDisposable
	{
		/// <summary>
		/// The Guid suffix gives each test instance its own folder, so one test's DLLs never show
		/// up in another test's load.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "TorraViaPlugIns" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// PlugInPath is static, so the value before the test is kept here for Dispose to restore
		/// for the code that runs after.
		/// </summary>
		private readonly string savedPath = PluginManagerInstance.PlugInPath;

		public PlugInManagerTests()
		{
			Directory.CreateDirectory(folder);
			// Created and Types are static on the base class, so a count from an earlier test
			// would carry over without this reset; the two type names are the ones the assertions
			// expect to get back.
			TestPluginBase.Created = 0;
			TestPluginBase.Types = new System.Collections.Generic.List<string> { "Test.Traffic", "Test.Noise" };
		}

		public void Dispose()
		{
			PluginManagerInstance.PlugInPath = savedPath;
			// A failed delete is swallowed so that cleanup can never turn a passing test into a
			// failing one.
			try { Directory.Delete(folder, true); } catch { }
		}

		// Compiles source into folder/name.dll against the plugin manager and this test assembly.
		private void CompileInto(string name, string source)
		{
			CompilerParameters options = new CompilerParameters { OutputAssembly = Path.Combine(folder, name + ".dll") };
			options.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Xml.dll", "System.Drawing.dll", "System.Windows.Forms.dll",
				typeof(PlugInAttribute).Assembly.Location, typeof(DevExpress.XtraBars.Bar).Assembly.Location, typeof(TestPluginBase).Assembly.Location });
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
			// On a compile error the compiler's output lines become the failure message.
			Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
		}

		private PluginManagerInstance LoadFolder()
		{
			// The path must be set before the constructor runs, since the manager reads it from
			// the static property.
			PluginManagerInstance.PlugInPath = folder;
			return new PluginManagerInstance();
		}

		[Fact]
		public void PluginInTheFolderIsCreatedOnceAndServedForEachType()
		{
			CompileInto("TrafficPlugin", "namespace Test { [TorraVia.PluginManager.PlugIn] public class Traffic : TorraVia.Tests.Plugins.TestPluginBase { } }");
			PluginManagerInstance plugins = LoadFolder();

			// One plugin class reports both names from TestPluginBase.Types, and the manager lists
			// them in that order.
			Assert.Equal(new[] { "Test.Traffic", "Test.Noise" }, plugins.Manager.GetSupportedTypes());
			ITorraViaPlugInInterface plugin = plugins.Manager.GetInstance("Test.Traffic");
			Assert.Equal("Traffic", plugin.GetPlugInName());
			// Both types map to the same object, and an unknown type gives null rather than an
			// error.
			Assert.Same(plugin, plugins.Manager.GetInstance("Test.Noise"));
			Assert.Null(plugins.Manager.GetInstance("Test.Unknown"));
			// A count of 1 shows the plugin was constructed once, not once per type.
			Assert.Equal(1, TestPluginBase.Created);
			// PluginNames holds one entry per served type, each with the plugin's name, so the
			// name appears twice.
			Assert.Equal(new[] { "Test.Traffic", "Test.Traffic" }, plugins.PluginNames);
		}

		// A plugin copied in while the program runs: Created comes while the file is still empty.
		[Fact]
		public void PluginCopiedInWhileRunningIsLoadedOnceWritten()
		{
			CompileInto("LatePlugin", "namespace Test { [TorraVia.PluginManager.PlugIn] public class Late : TorraVia.Tests.Plugins.TestPluginBase { } }");
			// The DLL is compiled, its bytes kept and the file deleted, so the folder is empty
			// when the manager starts and the plugin only arrives later.
			byte[] plugin = File.ReadAllBytes(Path.Combine(folder, "LatePlugin.dll"));
			File.Delete(Path.Combine(folder, "LatePlugin.dll"));
			PluginManagerInstance plugins = LoadFolder();

			using (FileStream copy = File.Create(Path.Combine(folder, "Copied.dll")))
			{
				// The file stays open and empty for a second before its bytes are written.
				System.Threading.Thread.Sleep(1000);
				copy.Write(plugin, 0, plugin.Length);
			}
			// Polls up to 50 times, 100 ms apart, so the manager gets about 5 seconds to pick up
			// the finished file.
			for (int i = 0; i < 50 && plugins.Manager.GetInstance("Test.Traffic") == null; i++)
				System.Threading.Thread.Sleep(100);
			Assert.Equal("Late", plugins.Manager.GetInstance("Test.Traffic").GetPlugInName());
		}

		[Fact]
		public void NonPluginAssembliesGiveNothing()
		{
			// One class lacks [PlugIn], the other is marked but is no plugin; junk.dll is no assembly.
			CompileInto("NotAPlugin", "namespace Test { public class Unmarked : TorraVia.Tests.Plugins.TestPluginBase { } "
				+ "[TorraVia.PluginManager.PlugIn] public class Marked { } }");
			// A file with the .dll extension that holds plain text must be skipped without
			// breaking the load.
			File.WriteAllText(Path.Combine(folder, "junk.dll"), "not an assembly");
			PluginManagerInstance plugins = LoadFolder();

			Assert.Empty(plugins.Manager.GetSupportedTypes());
			Assert.Null(plugins.Manager.GetInstance("Test.Traffic"));
			Assert.Equal(0, TestPluginBase.Created);
			Assert.Empty(plugins.PluginNames);
		}
	}
}
