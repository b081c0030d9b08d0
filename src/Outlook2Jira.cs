/*
 * Outlook add-in module that adds Jira actions to the ribbon, to mail context menus and to
 * command-bar menus for older hosts. Every entry point funnels into one of three shared actions:
 * create an issue, add a comment, or forward the mail. Each action resolves a MailItem through
 * O2JUtils, checks the stored connection settings and the license, opens a dialog or forwards,
 * then releases the mail item. AddinInitialize must run first: it loads settings into the
 * StorageItemHandler singleton and creates utils. If reading the settings throws, it hides the
 * add-in's controls and sets userProperties to null.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using NLog;
using Microsoft.Office.Interop.Outlook;
using Application = System.Windows.Forms.Application;
using System.Resources;
using System.Reflection;

#endregion

namespace outlook2jira
{
    /// <summary>
    /// Summary description for Outlook2Jira.
    /// </summary>
    /// 
    [Guid("71EA6BBB-E9AA-434B-BE3D-8D9C9D007626")]
    [ProgId("o2jexpress.AddinModule")]
    public class Outlook2Jira : ADXAddinModule
    {
        /// <summary>
        /// One logger shared by every instance; the Debug call in AddinInitialize writes only when
        /// the stored logging flag is true.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Settings store shared through a singleton; AddinInitialize sets this field to null when
        /// reading fails, and the JEMH PropertyChanging handler checks for that.
        /// </summary>
        private StorageItemHandler userProperties = StorageItemHandler.Instance;
        /// <summary>
        /// Assigned only in AddinInitialize after the settings read succeeds; the three action
        /// methods call it to turn a context into a MailItem.
        /// </summary>
        private O2JUtils utils;
        private ResourceManager resMan = new ResourceManager("outlook2jira.WinFormStrings",
                Assembly.GetExecutingAssembly());
        /// <summary>
        /// Starts as true and is replaced by the stored setting in AddinInitialize.
        /// </summary>
        private bool logging = true;

        private AddinExpress.MSO.ADXRibbonTab adxRibbonTabO2J;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroupSettings;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonConnectionSettings;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAdvancedConfig;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAbout;
        private AddinExpress.MSO.ADXRibbonContextMenu adxRibbonContextMenu1;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonCreateJiraIssue;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAddJiraComment;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonButtonGroupJiraTasks;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonCreateIssue;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonAddComment;
        private AddinExpress.MSO.ADXContextMenu adxContextMenu2007;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2007CreateJiraIssue;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2007AddComment;
        private AddinExpress.MSO.ADXOlExplorerMainMenu adxOlExplorerMainMenu2007;
        private AddinExpress.MSO.ADXCommandBarPopup adxCommandBarPopup2007;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2007_ConnectionSettings;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2007AdvancedConfig;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2007About;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButtonForwardToJEMH;
        private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton2007ForwardJEMH;
        /// <summary>
        /// Large icons by index: 0 comment, 1 create, 2 JEMH; used by the three large buttons in
        /// the Jira tasks ribbon group.
        /// </summary>
        internal System.Windows.Forms.ImageList o2jImages32;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonMenuButtonForwardJEMH;
        /// <summary>
        /// Small icons by index: 0 comment, 1 create, 2 JEMH, 3 tool, 4 info, 5 key; the Image
        /// numbers set in InitializeComponent point into this list.
        /// </summary>
        internal System.Windows.Forms.ImageList o2jImages16;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Visual styles are enabled before the components are built, so the Windows Forms dialogs
        /// this add-in opens use them.
        /// </summary>
        public Outlook2Jira()
        {
            // Required by Windows.Forms Class Composition Designer support
            Application.EnableVisualStyles();

            InitializeComponent();
        }

        /// <summary>
        /// Builds a ribbon tab with a settings group and a Jira tasks group, a ribbon context menu,
        /// a command-bar context menu, and an explorer main-menu popup, and pairs each ribbon
        /// button with a command-bar counterpart. The forward controls are limited to the read and
        /// explorer ribbons, leaving out compose, and start hidden; the ribbon ones are shown later
        /// by AddinInitialize or PropertyChanging.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Outlook2Jira));
            this.adxRibbonTabO2J = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroupSettings = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButtonConnectionSettings = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.o2jImages16 = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonButtonAdvancedConfig = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonAbout = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonGroupJiraTasks = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButtonCreateIssue = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.o2jImages32 = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonButtonAddComment = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonMenuButtonForwardJEMH = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonContextMenu1 = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.adxRibbonButtonCreateJiraIssue = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonAddJiraComment = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonForwardToJEMH = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxContextMenu2007 = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.adxCommandBarButton2007CreateJiraIssue = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton2007AddComment = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton2007ForwardJEMH = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxOlExplorerMainMenu2007 = new AddinExpress.MSO.ADXOlExplorerMainMenu(this.components);
            this.adxCommandBarPopup2007 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxCommandBarButton2007_ConnectionSettings = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton2007AdvancedConfig = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton2007About = new AddinExpress.MSO.ADXCommandBarButton(this.components);           
            // 
            // adxRibbonTabO2J
            // 
            resources.ApplyResources(this.adxRibbonTabO2J, "adxRibbonTabO2J");
            this.adxRibbonTabO2J.Controls.Add(this.adxRibbonGroupSettings);
            this.adxRibbonTabO2J.Controls.Add(this.adxRibbonButtonGroupJiraTasks);
            this.adxRibbonTabO2J.Id = "adxRibbonTab_o2j";
            this.adxRibbonTabO2J.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonGroupSettings
            // 
            resources.ApplyResources(this.adxRibbonGroupSettings, "adxRibbonGroupSettings");
            this.adxRibbonGroupSettings.Controls.Add(this.adxRibbonButtonConnectionSettings);
            this.adxRibbonGroupSettings.Controls.Add(this.adxRibbonButtonAdvancedConfig);
            this.adxRibbonGroupSettings.Controls.Add(this.adxRibbonButtonAbout);
            this.adxRibbonGroupSettings.Id = "adxRibbonGroup_7eb0d5be053840a7a1d62fb0289c15e9";
            this.adxRibbonGroupSettings.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroupSettings.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonButtonConnectionSettings
            // 
            resources.ApplyResources(this.adxRibbonButtonConnectionSettings, "adxRibbonButtonConnectionSettings");
            this.adxRibbonButtonConnectionSettings.Id = "adxRibbonButton_connectionSettings";
            this.adxRibbonButtonConnectionSettings.Image = 5;
            this.adxRibbonButtonConnectionSettings.ImageList = this.o2jImages16;
            this.adxRibbonButtonConnectionSettings.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonConnectionSettings.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonConnectionSettings_OnClick);
            this.adxRibbonButtonConnectionSettings.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // o2jImages16
            // 
            this.o2jImages16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("o2jImages16.ImageStream")));
            this.o2jImages16.TransparentColor = System.Drawing.Color.Transparent;
            this.o2jImages16.Images.SetKeyName(0, "o2j_comment16.png");
            this.o2jImages16.Images.SetKeyName(1, "o2j_create16.png");
            this.o2jImages16.Images.SetKeyName(2, "o2j_jemh16.png");
            this.o2jImages16.Images.SetKeyName(3, "tool_icon16.png");
            this.o2jImages16.Images.SetKeyName(4, "info_icon16.png");
            this.o2jImages16.Images.SetKeyName(5, "key_icon16.png");
            // 
            // adxRibbonButtonAdvancedConfig
            // 
            resources.ApplyResources(this.adxRibbonButtonAdvancedConfig, "adxRibbonButtonAdvancedConfig");
            this.adxRibbonButtonAdvancedConfig.Id = "adxRibbonButton_advancedConfiguration";
            this.adxRibbonButtonAdvancedConfig.Image = 3;
            this.adxRibbonButtonAdvancedConfig.ImageList = this.o2jImages16;
            this.adxRibbonButtonAdvancedConfig.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAdvancedConfig.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonAdvancedConfig_OnClick);
            this.adxRibbonButtonAdvancedConfig.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonButtonAbout
            // 
            resources.ApplyResources(this.adxRibbonButtonAbout, "adxRibbonButtonAbout");
            this.adxRibbonButtonAbout.Id = "adxRibbonButton_about";
            this.adxRibbonButtonAbout.Image = 4;
            this.adxRibbonButtonAbout.ImageList = this.o2jImages16;
            this.adxRibbonButtonAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAbout.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonAbout_OnClick);
            this.adxRibbonButtonAbout.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonButtonGroupJiraTasks
            // 
            this.adxRibbonButtonGroupJiraTasks.AutoScale = true;
            resources.ApplyResources(this.adxRibbonButtonGroupJiraTasks, "adxRibbonButtonGroupJiraTasks");
            this.adxRibbonButtonGroupJiraTasks.Controls.Add(this.adxRibbonButtonCreateIssue);
            this.adxRibbonButtonGroupJiraTasks.Controls.Add(this.adxRibbonButtonAddComment);
            this.adxRibbonButtonGroupJiraTasks.Controls.Add(this.adxRibbonMenuButtonForwardJEMH);
            this.adxRibbonButtonGroupJiraTasks.Id = "adxRibbonGroup_899891f4571e44c0b9c747d2267fcf82";
            this.adxRibbonButtonGroupJiraTasks.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonGroupJiraTasks.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonButtonCreateIssue
            // 
            resources.ApplyResources(this.adxRibbonButtonCreateIssue, "adxRibbonButtonCreateIssue");
            this.adxRibbonButtonCreateIssue.Id = "adxRibbonButton_3293b1def91a4b0b963b98fff862060f";
            this.adxRibbonButtonCreateIssue.Image = 1;
            this.adxRibbonButtonCreateIssue.ImageList = this.o2jImages32;
            this.adxRibbonButtonCreateIssue.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonCreateIssue.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.createJiraIssue_OnClick);
            this.adxRibbonButtonCreateIssue.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            this.adxRibbonButtonCreateIssue.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            // o2jImages32
            // 
            this.o2jImages32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("o2jImages32.ImageStream")));
            this.o2jImages32.TransparentColor = System.Drawing.Color.Transparent;
            this.o2jImages32.Images.SetKeyName(0, "o2j_comment32.png");
            this.o2jImages32.Images.SetKeyName(1, "o2j_create32.png");
            this.o2jImages32.Images.SetKeyName(2, "o2j_jemh32.png");
            // 
            // adxRibbonButtonAddComment
            // 
            resources.ApplyResources(this.adxRibbonButtonAddComment, "adxRibbonButtonAddComment");
            this.adxRibbonButtonAddComment.Id = "adxRibbonButton_0406d6eec7824a2d87a91bdd8b7e0d48";
            this.adxRibbonButtonAddComment.Image = 0;
            this.adxRibbonButtonAddComment.ImageList = this.o2jImages32;
            this.adxRibbonButtonAddComment.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAddComment.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddJiraComment_OnClick);
            this.adxRibbonButtonAddComment.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            this.adxRibbonButtonAddComment.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            // adxRibbonMenuButtonForwardJEMH
            // 
            resources.ApplyResources(this.adxRibbonMenuButtonForwardJEMH, "adxRibbonMenuButtonForwardJEMH");
            this.adxRibbonMenuButtonForwardJEMH.Id = "adxRibbonButton_872f767def354096b148adb40ef84b34";
            this.adxRibbonMenuButtonForwardJEMH.Image = 2;
            this.adxRibbonMenuButtonForwardJEMH.ImageList = this.o2jImages32;
            this.adxRibbonMenuButtonForwardJEMH.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenuButtonForwardJEMH.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ForwardMailToJEMH_OnClick);
            this.adxRibbonMenuButtonForwardJEMH.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRibbonButtonForwardToJEMH_PropertyChanging);
            this.adxRibbonMenuButtonForwardJEMH.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            this.adxRibbonMenuButtonForwardJEMH.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRibbonMenuButtonForwardJEMH.Visible = false;
            // 
            // adxRibbonContextMenu1
            // 
            this.adxRibbonContextMenu1.ContextMenuNames.AddRange(new string[] {
            "Outlook.Explorer.ContextMenuMailItem",
            "Outlook.Mail.Read.ContextMenuReadOnlyMailText",
            "Outlook.Explorer.ContextMenuReadOnlyMailText"});
            this.adxRibbonContextMenu1.Controls.Add(this.adxRibbonButtonCreateJiraIssue);
            this.adxRibbonContextMenu1.Controls.Add(this.adxRibbonButtonAddJiraComment);
            this.adxRibbonContextMenu1.Controls.Add(this.adxRibbonButtonForwardToJEMH);
            this.adxRibbonContextMenu1.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonButtonCreateJiraIssue
            // 
            resources.ApplyResources(this.adxRibbonButtonCreateJiraIssue, "adxRibbonButtonCreateJiraIssue");
            this.adxRibbonButtonCreateJiraIssue.Id = "adxRibbonButton_1edf8eb97c11482e91bbc66008cabc2d";
            this.adxRibbonButtonCreateJiraIssue.Image = 1;
            this.adxRibbonButtonCreateJiraIssue.ImageList = this.o2jImages16;
            this.adxRibbonButtonCreateJiraIssue.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonCreateJiraIssue.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.createJiraIssue_OnClick);
            this.adxRibbonButtonCreateJiraIssue.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonButtonAddJiraComment
            // 
            resources.ApplyResources(this.adxRibbonButtonAddJiraComment, "adxRibbonButtonAddJiraComment");
            this.adxRibbonButtonAddJiraComment.Id = "adxRibbonButton_5b5486b612e341d8acf6e810608f41dd";
            this.adxRibbonButtonAddJiraComment.Image = 0;
            this.adxRibbonButtonAddJiraComment.ImageList = this.o2jImages16;
            this.adxRibbonButtonAddJiraComment.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonAddJiraComment.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddJiraComment_OnClick);
            this.adxRibbonButtonAddJiraComment.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            // 
            // adxRibbonButtonForwardToJEMH
            // 
            resources.ApplyResources(this.adxRibbonButtonForwardToJEMH, "adxRibbonButtonForwardToJEMH");
            this.adxRibbonButtonForwardToJEMH.Id = "adxRibbonButton_590a64fc444343e38fbdfdcb1c744dbf";
            this.adxRibbonButtonForwardToJEMH.Image = 2;
            this.adxRibbonButtonForwardToJEMH.ImageList = this.o2jImages16;
            this.adxRibbonButtonForwardToJEMH.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonForwardToJEMH.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ForwardMailToJEMH_OnClick);
            this.adxRibbonButtonForwardToJEMH.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRibbonButtonForwardToJEMH_PropertyChanging);
            this.adxRibbonButtonForwardToJEMH.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            this.adxRibbonButtonForwardToJEMH.Visible = false;
            // 
            // adxContextMenu2007
            // 
            resources.ApplyResources(this.adxContextMenu2007, "adxContextMenu2007");
            this.adxContextMenu2007.CommandBarTag = "10ac3a7e-2a6a-49b6-b56d-2f0a7be46c20";
            this.adxContextMenu2007.Controls.Add(this.adxCommandBarButton2007CreateJiraIssue);
            this.adxContextMenu2007.Controls.Add(this.adxCommandBarButton2007AddComment);
            this.adxContextMenu2007.Controls.Add(this.adxCommandBarButton2007ForwardJEMH);
            this.adxContextMenu2007.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.adxContextMenu2007.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.adxContextMenu2007.Temporary = true;
            this.adxContextMenu2007.UpdateCounter = 12;
            // 
            // adxCommandBarButton2007CreateJiraIssue
            // 
            resources.ApplyResources(this.adxCommandBarButton2007CreateJiraIssue, "adxCommandBarButton2007CreateJiraIssue");
            this.adxCommandBarButton2007CreateJiraIssue.ControlTag = "61a0f3e6-7ae8-48c1-a75c-08541801124e";
            this.adxCommandBarButton2007CreateJiraIssue.Image = 1;
            this.adxCommandBarButton2007CreateJiraIssue.ImageList = this.o2jImages16;
            this.adxCommandBarButton2007CreateJiraIssue.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2007CreateJiraIssue.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton2007CreateJiraIssue.Temporary = true;
            this.adxCommandBarButton2007CreateJiraIssue.UpdateCounter = 16;
            this.adxCommandBarButton2007CreateJiraIssue.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton2007CreateJiraIssue_Click);
            // 
            // adxCommandBarButton2007AddComment
            // 
            resources.ApplyResources(this.adxCommandBarButton2007AddComment, "adxCommandBarButton2007AddComment");
            this.adxCommandBarButton2007AddComment.ControlTag = "c855f6dc-4719-4c0e-a1ba-a7515cc2502b";
            this.adxCommandBarButton2007AddComment.Image = 0;
            this.adxCommandBarButton2007AddComment.ImageList = this.o2jImages16;
            this.adxCommandBarButton2007AddComment.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2007AddComment.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton2007AddComment.Temporary = true;
            this.adxCommandBarButton2007AddComment.UpdateCounter = 13;
            this.adxCommandBarButton2007AddComment.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton2007AddComment_Click);
            // 
            // adxCommandBarButton2007ForwardJEMH
            // 
            resources.ApplyResources(this.adxCommandBarButton2007ForwardJEMH, "adxCommandBarButton2007ForwardJEMH");
            this.adxCommandBarButton2007ForwardJEMH.ControlTag = "ccc443b6-21ef-4bce-97db-e61ba42ceeed";
            this.adxCommandBarButton2007ForwardJEMH.Image = 2;
            this.adxCommandBarButton2007ForwardJEMH.ImageList = this.o2jImages16;
            this.adxCommandBarButton2007ForwardJEMH.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2007ForwardJEMH.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton2007ForwardJEMH.Temporary = true;
            this.adxCommandBarButton2007ForwardJEMH.UpdateCounter = 11;
            this.adxCommandBarButton2007ForwardJEMH.Visible = false;
            this.adxCommandBarButton2007ForwardJEMH.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton2007ForwardJEMH_Click);
            // 
            // adxOlExplorerMainMenu2007
            // 
            resources.ApplyResources(this.adxOlExplorerMainMenu2007, "adxOlExplorerMainMenu2007");
            this.adxOlExplorerMainMenu2007.CommandBarTag = "2fe935ff-fb59-4b04-b6d6-20a8fc14efb2";
            this.adxOlExplorerMainMenu2007.Controls.Add(this.adxCommandBarPopup2007);
            this.adxOlExplorerMainMenu2007.Temporary = true;
            this.adxOlExplorerMainMenu2007.UpdateCounter = 5;
            this.adxOlExplorerMainMenu2007.UseForRibbon = true;
            // 
            // adxCommandBarPopup2007
            // 
            this.adxCommandBarPopup2007.BeforeID = 30010;
            resources.ApplyResources(this.adxCommandBarPopup2007, "adxCommandBarPopup2007");
            this.adxCommandBarPopup2007.Controls.Add(this.adxCommandBarButton2007_ConnectionSettings);
            this.adxCommandBarPopup2007.Controls.Add(this.adxCommandBarButton2007AdvancedConfig);
            this.adxCommandBarPopup2007.Controls.Add(this.adxCommandBarButton2007About);
            this.adxCommandBarPopup2007.ControlTag = "0f194cb5-b59f-4eb4-b4d5-6bfa85e07182";
            this.adxCommandBarPopup2007.Temporary = true;
            this.adxCommandBarPopup2007.UpdateCounter = 6;
            // 
            // adxCommandBarButton2007_ConnectionSettings
            // 
            resources.ApplyResources(this.adxCommandBarButton2007_ConnectionSettings, "adxCommandBarButton2007_ConnectionSettings");
            this.adxCommandBarButton2007_ConnectionSettings.ControlTag = "7aa71528-859e-48e5-9a32-5feaafb38e01";
            this.adxCommandBarButton2007_ConnectionSettings.Image = 5;
            this.adxCommandBarButton2007_ConnectionSettings.ImageList = this.o2jImages16;
            this.adxCommandBarButton2007_ConnectionSettings.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2007_ConnectionSettings.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton2007_ConnectionSettings.Temporary = true;
            this.adxCommandBarButton2007_ConnectionSettings.UpdateCounter = 12;
            this.adxCommandBarButton2007_ConnectionSettings.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton2007_ConnectionSettings_Click);
            // 
            // adxCommandBarButton2007AdvancedConfig
            // 
            resources.ApplyResources(this.adxCommandBarButton2007AdvancedConfig, "adxCommandBarButton2007AdvancedConfig");
            this.adxCommandBarButton2007AdvancedConfig.ControlTag = "0e1a29c2-df22-433b-9204-4a49c5a00d2b";
            this.adxCommandBarButton2007AdvancedConfig.Image = 3;
            this.adxCommandBarButton2007AdvancedConfig.ImageList = this.o2jImages16;
            this.adxCommandBarButton2007AdvancedConfig.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2007AdvancedConfig.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton2007AdvancedConfig.Temporary = true;
            this.adxCommandBarButton2007AdvancedConfig.UpdateCounter = 11;
            this.adxCommandBarButton2007AdvancedConfig.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton2007AdvancedConfig_Click);
            // 
            // adxCommandBarButton2007About
            // 
            resources.ApplyResources(this.adxCommandBarButton2007About, "adxCommandBarButton2007About");
            this.adxCommandBarButton2007About.ControlTag = "87a4685e-53a1-4247-aa87-49fb567606ea";
            this.adxCommandBarButton2007About.Image = 4;
            this.adxCommandBarButton2007About.ImageList = this.o2jImages16;
            this.adxCommandBarButton2007About.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2007About.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButton2007About.Temporary = true;
            this.adxCommandBarButton2007About.UpdateCounter = 17;
            this.adxCommandBarButton2007About.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton2007About_Click);

            resources.ApplyResources(this, "$this");
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.Outlook2Jira_AddinInitialize);
        }

        #region Class Composition code

        /// <summary>
        /// Required by designer
        /// </summary>
        public override IContainer GetContainer()
        {
            // Creates the container lazily if the designer asks for it before InitializeComponent
            // has run.
            if (components == null)
                components = new Container();
            return components;
        }

        /// <summary>
        /// Required by designer
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            // COM registration and unregistration are handed to Add-in Express with the module
            // type.
            ADXAddinModule.ADXRegister(t);
        }

        /// <summary>
        /// Required by designer
        /// </summary>
        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        /// <summary>
        /// Required by designer
        /// </summary>
        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        #endregion

        private void Outlook2Jira_AddinInitialize(object sender, EventArgs e)
        {
            // On hosts with major version 14 or later, the command-bar menus are not mapped onto
            // the ribbon, so those hosts get the ribbon controls instead.
            if (HostMajorVersion >= 14)
            {
                adxContextMenu2007.UseForRibbon = false;
                adxOlExplorerMainMenu2007.UseForRibbon = false;
            }
            // Must run before any settings getter, because isLogging and the JEMH checks read from
            // the loaded store.
            userProperties.initializeProperties(OutlookApp);
            try
            {
                // This is the first read of the loaded settings; if it throws, the catch hides the
                // add-in's entry points and returns before utils is created.
                logging = userProperties.isLogging();
                if(logging)
                    logger.Debug("Add-in Startup");
            }
            catch
            {
                adxContextMenu2007.UseForRibbon = false;
                adxOlExplorerMainMenu2007.UseForRibbon = false;
                adxRibbonContextMenu1.Enabled = false;
                adxRibbonTabO2J.Visible = false;
                adxCommandBarPopup2007.Visible = false;
                adxCommandBarButton2007CreateJiraIssue.Visible = false;
                adxCommandBarButton2007AddComment.Visible = false;
                userProperties = null;
                return;
            }

            utils = new O2JUtils();

            // Only the two ribbon forward buttons are shown here; the command-bar forward button
            // keeps the hidden state set in InitializeComponent.
            if (userProperties.isJEMHActivated()){
                adxRibbonButtonForwardToJEMH.Visible = true;
                adxRibbonMenuButtonForwardJEMH.Visible = true;
            }
        }

        private void adxRibbonButtonConnectionSettings_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The login dialog is modal, and it is disposed after it closes.
            ConfigLogin loginDialog = new ConfigLogin();
            loginDialog.ShowDialog();
            loginDialog.Dispose();
        }

        void adxRibbonButtonAdvancedConfig_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ConfigAdvanced adv = new ConfigAdvanced();
            // The dialog can already be disposed after its constructor runs, and then ShowDialog
            // is skipped; Dispose is still called in both cases.
            if (!adv.IsDisposed)
            {
                adv.ShowDialog();
            }
            adv.Dispose();
        }

        void adxRibbonButtonAbout_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            AboutO2J about = new AboutO2J();
            about.ShowDialog();
            about.Dispose();
        }


        /// <summary>
        /// Command-bar twin of the ribbon connection-settings handler, with the same modal
        /// show-then-dispose steps.
        /// </summary>
        private void adxCommandBarButton2007_ConnectionSettings_Click(object sender)
        {
            ConfigLogin loginDialog = new ConfigLogin();
            loginDialog.ShowDialog();
            loginDialog.Dispose();
        }

        void adxCommandBarButton2007AdvancedConfig_Click(object sender)
        {
            ConfigAdvanced adv = new ConfigAdvanced();
            if (!adv.IsDisposed)
            {
                adv.ShowDialog();
            }
            adv.Dispose();
        }

        void adxCommandBarButton2007About_Click(object sender)
        {
            AboutO2J about = new AboutO2J();
            about.ShowDialog();
            about.Dispose();
        }

        /// <summary>
        /// Ribbon handlers pass the control's Context, while the command-bar handlers pass the
        /// active explorer; GetMailItemFromContext receives either kind.
        /// </summary>
        void createJiraIssue_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            CreateJiraIssue(control.Context);
        }

        void adxCommandBarButton2007CreateJiraIssue_Click(object sender)
        {
            CreateJiraIssue(OutlookApp.ActiveExplorer());
        }

        void AddJiraComment_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            AddJiraComment(control.Context);
        }

        void adxCommandBarButton2007AddComment_Click(object sender)
        {
            AddJiraComment(OutlookApp.ActiveExplorer());
        }

        void ForwardMailToJEMH_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ForwardMailToJEMH(control.Context);
        }

        void adxCommandBarButton2007ForwardJEMH_Click(object sender)
        {
            ForwardMailToJEMH(OutlookApp.ActiveExplorer());
        }


        void CreateJiraIssue(object context)
        {
            // The checks short-circuit left to right: with no mail item, neither the login dialog
            // nor the license check runs. If the settings are incomplete, the login dialog opens
            // and false is still returned, so the user has to click again.
            MailItem mailItem =  utils.GetMailItemFromContext(context);
            LicenseManager licenseManager = new LicenseManager();
            if (mailItem != null && isConnectionSettingComplete() && licenseManager.IsLicenseValid())
            {
                CreateIssueDialog createJiraIssueDialog = new CreateIssueDialog(mailItem);
                if(!createJiraIssueDialog.IsDisposed)
                    createJiraIssueDialog.ShowDialog();
                createJiraIssueDialog.Dispose();
                // Releases the COM reference to the mail item once the dialog has closed.
                Marshal.ReleaseComObject(mailItem);
            }
        }

        void AddJiraComment(object context)
        {
            MailItem mailItem =  utils.GetMailItemFromContext(context);
            LicenseManager licenseManager = new LicenseManager();
            if (mailItem != null && isConnectionSettingComplete() && licenseManager.IsLicenseValid())
            {
                AddCommentDialog jiraCommentDialog = new AddCommentDialog(mailItem);
                if(!jiraCommentDialog.IsDisposed)
                    jiraCommentDialog.ShowDialog();
                jiraCommentDialog.Dispose();
                Marshal.ReleaseComObject(mailItem);
            }
        }

        /// <summary>
        /// The flow matches CreateJiraIssue, but after the checks pass it either forwards straight
        /// away or asks for a profile.
        /// </summary>
        void ForwardMailToJEMH(object context)
        {
            MailItem mailItem = utils.GetMailItemFromContext(context);
            LicenseManager licenseManager = new LicenseManager();
            if (mailItem != null && isConnectionSettingComplete() && licenseManager.IsLicenseValid())
            {
                String jemhProfileId = userProperties.getJEMHDefaultProfileId();

                // With no default JEMH profile stored, the user picks one. For example, an empty
                // id opens SelectJEMHProfile, and a stored id forwards through utils without any
                // dialog.
                if (String.IsNullOrEmpty(jemhProfileId))
                {
                    SelectJEMHProfile diag = new SelectJEMHProfile(mailItem);
                    // The picker is shown only when it loaded at least one profile; with a null or
                    // empty list, nothing is shown and the mail is not forwarded.
                    if (!diag.IsDisposed && diag.jemhProfiles != null && diag.jemhProfiles.Count > 0)
                    {
                        diag.ShowDialog();
                    }
                    diag.Dispose();
                }
                else
                {
                    utils.forwardMailToJEMH(mailItem, jemhProfileId);
                }
                Marshal.ReleaseComObject(mailItem);
            }
        }


        /// <summary>
        /// Checks if all the connection settings are set
        /// and displays the Login Dialog if not
        /// </summary>
        /// <returns>true if the settings are set</returns>
        private bool isConnectionSettingComplete()
        {
            // All three of URL, password and username must be non-empty; if any is missing, the
            // login dialog is shown and false is returned.
            if (!String.IsNullOrEmpty(userProperties.getJiraUrl()) &&
                !String.IsNullOrEmpty(userProperties.getJiraPassword()) &&
                !String.IsNullOrEmpty(userProperties.getJiraUsername()))
                return true;

            ConfigLogin loginDialog = new ConfigLogin();
            loginDialog.ShowDialog();
            loginDialog.Dispose();
            return false;
        }

        /// <summary>
        /// Called when Add-in Express queries a ribbon property. For Visible, the answer is
        /// replaced on every query with the current JEMH activation state, and both ribbon forward
        /// buttons are kept in step. A null userProperties after a failed startup hides them.
        /// </summary>
        private void adxRibbonButtonForwardToJEMH_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                if (userProperties != null && userProperties.isJEMHActivated())
                {
                    adxRibbonButtonForwardToJEMH.Visible = true;
                    adxRibbonMenuButtonForwardJEMH.Visible = true;
                    e.Value = true;
                }
                else
                {
                    adxRibbonButtonForwardToJEMH.Visible = false;
                    adxRibbonMenuButtonForwardJEMH.Visible = false;
                    e.Value = false;
                }
            }

        }

       

        #region  Add-in Express automatic code

        // Required by Add-in Express - do not modify
        // the methods within this region

        #region  AddinInitialize / AddinTerminate

        public static Outlook2Jira CurrentInstance
        {
            // Returns null if the running module is not an Outlook2Jira.
            get { return ADXAddinModule.CurrentInstance as Outlook2Jira; }
        }
        #endregion

        #region  OutlookApp

        public Microsoft.Office.Interop.Outlook._Application OutlookApp
        {
            get
            {
                // Returns null when the host application is not Outlook.
                return HostApplication as Microsoft.Office.Interop.Outlook._Application;
            }
        }
        #endregion

        #endregion
    }
}
