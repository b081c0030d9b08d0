// Stand-in for Add-in Express (AddinExpress.MSO): the add-in module base class and the ribbon and
// command bar components that a module's designer code creates, with the events that the stand-in
// host (OutlookStandIn.Host) raises.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    [Flags]
    public enum ADXRibbons { msrOutlookMailRead = 1, msrOutlookMailCompose = 2, msrOutlookExplorer = 4 }
    public enum ADXRibbonXControlSize { Regular, Large }
    public enum ADXOfficeHostApp { ohaOutlook }
    public enum ADXMsoButtonStyle { adxMsoButtonIconAndCaption }
    public enum ADXRibbonControlPropertyType { Visible }

    /// <summary>The control a ribbon action comes from; Context is the window it was used in.</summary>
    public interface IRibbonControl
    {
        object Context { get; }
    }

    internal class RibbonControl : IRibbonControl
    {
        internal RibbonControl(object context)
        {
            Context = context;
        }

        public object Context { get; }
    }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        internal ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value)
        {
            PropertyType = propertyType;
            Value = value;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }
        public object Value { get; set; }
    }

    /// <summary>The add-in's start: the host constructs it, sets HostApplication and raises AddinInitialize.</summary>
    public class ADXAddinModule : Component
    {
        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; internal set; }
        /// <summary>
        /// The value is fixed at 16 here; Add-in Express reports the major version of the Office
        /// application actually running.
        /// </summary>
        public int HostMajorVersion { get { return 16; } }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public event ADXEvents_EventHandler AddinInitialize;

        internal void RaiseAddinInitialize()
        {
            AddinInitialize?.Invoke(this, EventArgs.Empty);
        }

        public virtual IContainer GetContainer()
        {
            return Container;
        }

        public virtual void UninstallControls()
        {
        }

        // Registration with Office is no matter for the stand-in host.
        public static void ADXRegister(Type t)
        {
        }

        public static void ADXUnregister(Type t)
        {
        }
    }

    /// <summary>What the ribbon and command bar components share.</summary>
    public class ADXControlBase : Component
    {
        public ADXControlBase(IContainer container)
        {
            container.Add(this);
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool UseForRibbon { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public List<ADXControlBase> Controls { get; } = new List<ADXControlBase>();
        public int Image { get; set; } = -1;
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public string ControlTag { get; set; }
        public string CommandBarTag { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXRibbonTab : ADXControlBase
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonGroup : ADXControlBase
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
        }

        public bool AutoScale { get; set; }
    }

    public class ADXRibbonButton : ADXControlBase
    {
        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public ADXRibbonXControlSize Size { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;
        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        internal void RaiseOnClick(object context)
        {
            OnClick?.Invoke(this, new RibbonControl(context), false);
        }

        /// <summary>Asks for Visible as Outlook does for getVisible; a handler may set Visible or e.Value.</summary>
        internal void RaiseVisibleChanging()
        {
            bool asked = Visible;
            ADXRibbonPropertyChangingEventArgs e = new ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType.Visible, asked);
            PropertyChanging?.Invoke(this, e);
            if (e.Value is bool && (bool)e.Value != asked)
            {
                Visible = (bool)e.Value;
            }
        }
    }

    public class ADXRibbonContextMenu : ADXControlBase
    {
        public ADXRibbonContextMenu(IContainer container) : base(container)
        {
        }

        public List<string> ContextMenuNames { get; } = new List<string>();
    }

    public class ADXContextMenu : ADXControlBase
    {
        public ADXContextMenu(IContainer container) : base(container)
        {
        }

        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    public class ADXOlExplorerMainMenu : ADXControlBase
    {
        public ADXOlExplorerMainMenu(IContainer container) : base(container)
        {
        }
    }

    public class ADXCommandBarButton : ADXControlBase
    {
        public ADXCommandBarButton(IContainer container) : base(container)
        {
        }

        public ADXMsoButtonStyle Style { get; set; }
        // The stand-in host shows the ribbon only, so nothing raises the command bar's Click.
        public event ADXClick_EventHandler Click;
    }

    public class ADXCommandBarPopup : ADXControlBase
    {
        public ADXCommandBarPopup(IContainer container) : base(container)
        {
        }

        public int BeforeID { get; set; }
    }
}
