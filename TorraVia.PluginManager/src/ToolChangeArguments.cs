/*
 * Event arguments that carry a requested tool type and a string parameter for it.
 */
using System;

namespace TorraVia.PluginManager
{
    public class ToolChangeArguments : EventArgs
    {
        public enum ToolTypes { Pointer, GeneralObjectDrawing, Diagnostic, Group, Phase }
        public ToolTypes NewTool;
        public string ToolParameter;
    }
}
