// Stand-in for Autodesk Revit's API: the ribbon objects. They keep what the add-in gives them (panel, button
// data, icons, tooltip, help) so the host can list them; nothing is drawn.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum Tab { AddIns, Analyze }

    public enum ContextualHelpType { None, Url, ContextId, ChmFile }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public abstract class RibbonItemData
    {
        ContextualHelp help;
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        /// <summary>The icons (WPF ImageSource in Revit; kept as given).</summary>
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text, assemblyName, className) { }
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; }
        public string Name { get; }
        public string ItemText { get; }
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only PushButtonData is taken; any other item data throws ArgumentException here,
            // unlike Revit, which also adds pulldown buttons, split buttons and other ribbon
            // items.
            RibbonItem item = itemData is PushButtonData push ? new PushButton(push) : null;
            if (item == null) throw new System.ArgumentException("Unsupported ribbon item data.");
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => items.ToArray();
    }
}
