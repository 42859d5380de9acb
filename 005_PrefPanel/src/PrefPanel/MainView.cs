using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Obrotro.Grid12E.UI;
using Obrotro.WinFormsControls;
using PrefPanel.Properties;
using BrandingHelper;
using BrandingHelperUI;
using System.ComponentModel;

namespace PrefPanel
{
    /// <summary>
    /// Implements IMainView as a passive view: it owns all controls and layout arithmetic, while
    /// every decision (which plugins exist, what a click does, what gateway is chosen) comes from
    /// subscribers to its events. State shared across methods is m_bExpanded, m_bAgComboPresent,
    /// m_labelList and m_copyrightLabelY, which the expand, update-check and error-pane code each
    /// read and adjust in turn.
    /// </summary>
    public class MainView : System.Windows.Forms.Form, IMainView
    {
        #region Constants

        /// <summary>
        /// Pixel sizes for the default layout; CLIENTWIDTH and CLIENTHEIGHT are also the baseline
        /// the updateInfo setter restores before adding its error pane.
        /// </summary>
        private static int CLIENTWIDTH = 620;
        private static int CLIENTHEIGHT = 248;
        /// <summary>
        /// Heights of the bottom-docked info panel and the filling panel; the info panel keeps this
        /// height until removeUpdateCheck or updateInfo changes it.
        /// </summary>
        private static int TOPPANELHEIGHT = 160;
        private static int MIDDLEPANELHEIGHT = 50;
        private static int BOTTOMPANELHEIGHT = 50;
        /// <summary>
        /// Height given to the gateway panel; advanceLink_Click also adds its difference from
        /// MIDDLEPANELHEIGHT (80 - 50 = 30) to the form growth when that panel is shown.
        /// </summary>
        private static int AGPANELHEIGHT = 80; 
        /// <summary>
        /// Fallback when the button_margin_right resource does not parse; the resulting margin is
        /// used both as the right inset of the buttons and as the left x of the title, labels and
        /// dividers.
        /// </summary>
        private static int MARGINRIGHT = 20;
        private static int MARGINTOP = 25;
        /// <summary>
        /// Minimum button size; buttons can grow past it through AutoSize, and OnLoad uses the
        /// width to pull a widened system info button back left.
        /// </summary>
        private static int BUTTONWIDTH = 86;
        private static int BUTTONHEIGHT = 25;
        /// <summary>
        /// Spacing between the title and the version row, and between the version label and the
        /// text column to its right.
        /// </summary>
        private static int VERSIONLABELGAP = 10;
        /// <summary>
        /// Shared static fonts; the nested control classes use c_GenericTextFont as their default
        /// font, so changing it restyles every formatted control.
        /// </summary>
        private static System.Drawing.Font c_GenericTitleFont = FontProvider.GetTitleFont(12.5f);
        private static System.Drawing.Font c_GenericTextFont = FontProvider.GetTextFont(8.5f);
        /// <summary>
        /// labelMargin + labelWidth (22 + 10 = 32) is the row pitch used by the collapse
        /// arithmetic, and 20 + 10 + 22 = 52 is the first plugin row's base y.
        /// </summary>
        private int labelMargin = 22;
        private int linegap = 18;
        private int labelWidth = 10;
        /// <summary>
        /// Maximum visible height of the update error pane; longer content scrolls inside it.
        /// </summary>
        private int errorpaneHeight = 100;

        /// <summary>
        /// Fonts built from the generic text font's family at fixed point sizes, so they follow
        /// whatever family FontProvider returns.
        /// </summary>
        private Font LabelFont = new Font(c_GenericTextFont.FontFamily, 9, FontStyle.Regular);
        private Font AboutFont = new Font(c_GenericTextFont.FontFamily, 15, FontStyle.Bold);
        private Font VersionFont = new Font(c_GenericTextFont.FontFamily, 9, FontStyle.Bold);
        private Font AdvancedPropertiesFont = new Font(c_GenericTextFont.FontFamily, 15, FontStyle.Bold);
        private Font VersionInfoFont = new Font(c_GenericTextFont.FontFamily, 9, FontStyle.Regular);
        private Font AgeeLabelFont = new Font(c_GenericTextFont.FontFamily, 10, FontStyle.Bold);

        #endregion Constants

        #region  Variables

        /// <summary>
        /// m_TopPanel is docked at the bottom of the form despite its name, and m_MiddlePanel fills
        /// the space above it.
        /// </summary>
        private System.Windows.Forms.Panel m_TopPanel;
        private System.Windows.Forms.Panel m_MiddlePanel;
        private FormattedButton m_updateButton;
        private FormattedButton m_systemInfoButton;
        private FormattedButton m_okButton;
        private FormattedLabel m_expanderLabel;
        private FormattedLabel m_versionLabel;
        private FormattedLabel m_AboutLabel;
        private FormattedLabel m_versionInfoLabel;
        private FormattedLabel m_copyrightLabel;
        private LinkLabelEx m_copyrightLink;
        private FormattedLabel m_updateCheckLabel;
        /// <summary>
        /// Plugin links created on the last expand, kept so the collapse branch can remove exactly
        /// those controls and compute how much to shrink.
        /// </summary>
        private List<LinkLabel> m_labelList;
        /// <summary>
        /// Panel holding the gateway label, combo and OK button; it is only added to m_MiddlePanel
        /// when the expand call returns a gateway list.
        /// </summary>
        private System.Windows.Forms.Panel m_AgPanel;
        private FormattedLabel m_AgLabel;
        private FormattedComboBox m_AgCombo;
        private ToolTip toolTip1;
        /// <summary>
        /// Backing values for versionString and updateString; both are still unset when the
        /// constructor creates the labels that display them, so the labels get their real text only
        /// through the property setters.
        /// </summary>
        private string verInfo;
        private string updateCheckInfo;
        /// <summary>
        /// Top-left origin of the plugin link grid inside m_MiddlePanel, fixed in the constructor.
        /// </summary>
        private int labelStartX;
        private int labelStartY;
        /// <summary>
        /// True while plugin links are shown; advanceLink_Click flips it after a successful expand
        /// or collapse.
        /// </summary>
        private bool m_bExpanded;
        /// <summary>
        /// Remembers whether the last expand added the gateway panel, so collapse knows to remove
        /// it, clear its items and subtract its extra height.
        /// </summary>
        private bool m_bAgComboPresent;
        private int m_copyrightLabelY;
        private int versionInfoLabelStartX;
        /// <summary>
        /// Width available between the version label's right edge and the update button's left
        /// edge, computed once at the end of the constructor and used as the error pane width.
        /// </summary>
        private int errorLen;
        private List<LogError> m_updateInfo;
        /// <summary>
        /// Disposed by Dispose when non-null.
        /// </summary>
        private IContainer components;
        #endregion

        #region Events

        /// <summary>
        /// Each plain EventHandler event is raised with the sender and arguments of the control
        /// event that triggered it.
        /// </summary>
        public event EventHandler UpdateButtonClicked;
        public event EventHandler SystemInfoButtonClicked;
        public event EventHandler OkButtonClicked;       
        /// <summary>
        /// Raised when the plugin area is expanded; the subscriber returns the plugin list and
        /// passes back the gateway names and selected gateway index through out parameters.
        /// </summary>
        public event AdvanceLinkClicked advanceLinkClicked;
        /// <summary>
        /// The subscriber gets the clicked plugin's store string from the label's Tag plus this
        /// form, and returns a context menu to show.
        /// </summary>
        public event PluginLabelClicked PluginLabelClicked;
        /// <summary>
        /// Receives the selected gateway item converted to a string.
        /// </summary>
        public event AgSelectionChanged AgSelectionChanged;
        public event EventHandler formClosed;
        public event EventHandler copyRightLinkClicked;

        #endregion Events

        #region  Constructors

        /// <summary>
        /// Builds every control in a fixed order: buttons, the info panel labels, the expander
        /// heading, the gateway panel, then docking, tooltips and the derived width errorLen. Later
        /// methods depend on the positions computed here.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
            // In high contrast mode the system colours are kept; the final BackColor is set again
            // from PanelBackCol at the end of the constructor.
            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn) BackColor = Color.White;

            int marginRight;
            // The resource string gives the margin in pixels, e.g. "20" gives 20; any text that is
            // not an integer falls back to MARGINRIGHT.
            if (!Int32.TryParse(Resources.button_margin_right, out marginRight)) 
                marginRight = MARGINRIGHT;

            // One Graphics object serves every MeasureString call in the constructor and is
            // disposed as its last step.
            System.Drawing.Graphics graph = CreateGraphics();

            // Dimensions of the whole panel
            ClientSize = new System.Drawing.Size(CLIENTWIDTH, CLIENTHEIGHT);
            m_TopPanel = new System.Windows.Forms.Panel();

            m_MiddlePanel = new System.Windows.Forms.Panel();

            // Layout is suspended on the form and both panels while controls are added and sized,
            // and resumed near the end so positions are applied in one pass.
            SuspendLayout();
            m_TopPanel.SuspendLayout();
            m_MiddlePanel.SuspendLayout();
            // Update button
            m_updateButton = new FormattedButton("Update", Resources.update_button_text, BUTTONWIDTH,
                BUTTONHEIGHT, CLIENTWIDTH - marginRight - BUTTONWIDTH, MARGINTOP, true, new EventHandler(updateButton_Click));

            //System Info button
            m_systemInfoButton = new FormattedButton("System Info", Resources.systemInfo_button_text, BUTTONWIDTH,
                BUTTONHEIGHT, CLIENTWIDTH - marginRight - BUTTONWIDTH, 12, true, new EventHandler(sysInfoButton_Click));

            //OK Button
            m_okButton = new FormattedButton("OK", Resources.ok_button_text, BUTTONWIDTH, BUTTONHEIGHT,
                CLIENTWIDTH - marginRight - BUTTONWIDTH, (BOTTOMPANELHEIGHT - BUTTONHEIGHT) / 2, true, new EventHandler(okButton_Click));
            
            // With the default margin the buttons' x is 620 - 20 - 86 = 514, right-aligned to the
            // margin; the OK button's y of (50 - 25) / 2 = 12 is replaced when it moves into the
            // gateway panel.
            System.Drawing.SizeF size; System.Drawing.Font newFont;

            newFont = new System.Drawing.Font(c_GenericTextFont, System.Drawing.FontStyle.Bold);
            SizeF size2 = graph.MeasureString(Resources.version_label, newFont);
            // "About label
            size = graph.MeasureString(Resources.version_label, AboutFont);
            m_AboutLabel = new FormattedLabel("About", Resources.About_label, marginRight, MARGINTOP, AboutFont, GenericLabelColor);

            // "Version" label
            int versionLabelY = m_AboutLabel.Location.Y + (int)size.Height + VERSIONLABELGAP;
            m_versionLabel = new FormattedLabel("Version", Resources.version_label, marginRight, versionLabelY, VersionFont, GenericLabelColor);
            // Width is rounded up so the column never overlaps the label; a measured width of 80.3
            // with margin 20 gives 20 + 81 + 10 = 111.
            versionInfoLabelStartX = marginRight + (int)System.Math.Ceiling(size.Width) + VERSIONLABELGAP;

            // verInfo
            m_versionInfoLabel = new FormattedLabel("verInfo", verInfo, versionInfoLabelStartX, versionLabelY, VersionInfoFont, GenericLabelColor);

            // updateCheckInfo
            m_updateCheckLabel = new FormattedLabel("updateInfo", updateCheckInfo, versionInfoLabelStartX, MARGINTOP + linegap, c_GenericTextFont);

            // InfoText
            size = graph.MeasureString(Resources.version_label, VersionInfoFont);
            m_copyrightLabelY = m_versionLabel.Location.Y + (int)size.Height;
            m_copyrightLabel = new FormattedLabel("copyrightInfo", Resources.copyright_text, versionInfoLabelStartX, m_copyrightLabelY, VersionInfoFont);
            m_copyrightLink = new LinkLabelEx(new EventHandler(copyrightLink_Click));
            m_copyrightLink.AutoSize = true;
            m_copyrightLink.Location = new System.Drawing.Point(versionInfoLabelStartX, m_copyrightLabel.Location.Y + (int)size.Height);
            m_copyrightLink.Name = "copyRightLink";
            m_copyrightLink.TabStop = true;
            m_copyrightLink.Text = Resources.third_party_notices;
            m_copyrightLink.Click += new EventHandler(copyrightLink_Click);
            m_copyrightLink.MouseEnter += new EventHandler(linkLabel_MouseEnter);
            m_copyrightLink.MouseLeave += new EventHandler(linkLabel_MouseLeave);
            
            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn)
            {
                // FromArgb(int) takes alpha from the top byte of the value, so wrapping it with
                // alpha 255 makes the colour fully opaque; the same pair of values is swapped by
                // the MouseEnter and MouseLeave handlers.
                m_copyrightLink.LinkColor = Color.FromArgb(255, Color.FromArgb(357770));
                m_copyrightLink.ActiveLinkColor = Color.FromArgb(255, Color.FromArgb(357770));
            }   
            m_copyrightLink.LinkBehavior = LinkBehavior.NeverUnderline;
            m_copyrightLink.Font = VersionInfoFont;

            // Plugin links start 3 pixels right of the margin; their base y is 20 + 10 + 22 = 52,
            // below the expander heading placed at y 20.
            labelStartX = marginRight + 3;
            labelStartY = 20 + labelWidth + labelMargin;

            m_expanderLabel = new FormattedLabel("Advanced", Resources.advanced_label, labelStartX, 20,
                AdvancedPropertiesFont, GenericLabelColor);

            // HorizontalDivider takes a right edge, not a width: 620 - 20 as right edge and 20 as
            // x give a 580-pixel line at y 10.
            System.Windows.Forms.Label line = HorizontalDivider(this.ClientRectangle.Width - marginRight, marginRight, 10);
            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn)            
                m_TopPanel.BackColor = Color.White;
            
            // Add managed components
            m_TopPanel.Controls.Add(line);
            m_TopPanel.Controls.Add(m_AboutLabel);
            m_TopPanel.Controls.Add(m_versionLabel);
            m_TopPanel.Controls.Add(m_versionInfoLabel);
            m_TopPanel.Controls.Add(m_copyrightLink);
            m_TopPanel.Controls.Add(m_copyrightLabel);

            // Top pane
            m_TopPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            m_TopPanel.Location = new System.Drawing.Point(0, MIDDLEPANELHEIGHT);
            m_TopPanel.Name = "topPane";
            // With DockStyle.Bottom only the height counts, so the info panel is 160 pixels tall
            // until later methods resize it.
            m_TopPanel.Size = new System.Drawing.Size(this.ClientRectangle.Width, TOPPANELHEIGHT);
            m_TopPanel.TabIndex = 7;

            m_MiddlePanel.Controls.Add(m_expanderLabel);  // addedmanaged component

            // Middle pane
            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn)
                m_MiddlePanel.BackColor = Color.White;
            // DockStyle.Fill ignores the Location and Size set below; the panel's height follows
            // the form's client height as it grows or shrinks.
            m_MiddlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_MiddlePanel.Location = new System.Drawing.Point(0, 0);
            m_MiddlePanel.Name = "middlePane";
            m_MiddlePanel.Size = new System.Drawing.Size(this.ClientRectangle.Width, MIDDLEPANELHEIGHT);
            m_MiddlePanel.TabIndex = 8;

            // Created here but attached to m_MiddlePanel only by advanceLink_Click when gateways
            // are returned.
            m_AgPanel = new Panel();

            // Draw line above AG combo
            System.Windows.Forms.Label line1 = HorizontalDivider(this.ClientRectangle.Width - marginRight, marginRight, 10);

            // Access gateway panel
            size = graph.MeasureString(Resources.ag_label, AgeeLabelFont);
            // Centres the label vertically below the divider within the panel's current height.
            int labelY = line1.Height + (m_AgPanel.Height - line1.Height) / 2;
            m_AgLabel = new FormattedLabel("Access Gateway", Resources.ag_label, marginRight, labelY, AgeeLabelFont, GenericLabelColor);

            // Access gateway combo box
            m_AgCombo = new FormattedComboBox(m_AgPanel, "comboAg", "", null, 0, 0, new EventHandler(agSelection_Changed), 210);
            m_AgCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_AgCombo.Size = new System.Drawing.Size(130, 30);
            // The combo starts 30 pixels right of the measured gateway label text, rounded up.
            m_AgCombo.Location = new Point(marginRight + (int)Math.Ceiling(size.Width) + 30, labelY);
            // The OK button is moved into the gateway panel, 10 pixels right of the combo and 2
            // pixels higher, and sized from the combo's height. It starts disabled and is enabled
            // by the first selection change.
            Size buttonSize = new System.Drawing.Size(m_okButton.Size.Width, m_AgCombo.Size.Height - 4);
            m_okButton.Size = buttonSize;
            m_okButton.Location = new System.Drawing.Point(m_AgCombo.Location.X + m_AgCombo.Size.Width + 10, m_AgCombo.Location.Y - 2);
            m_okButton.Enabled = false;
            m_AgPanel.SuspendLayout();

            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn)            
                m_AgPanel.BackColor = Color.White;
            m_AgPanel.Controls.Add(line1);
            m_AgPanel.Controls.Add(m_AgLabel);
            m_AgPanel.Controls.Add(m_AgCombo);
            m_AgPanel.Controls.Add(m_okButton);
            m_AgPanel.Location = new System.Drawing.Point(0, 0);
            m_AgPanel.Name = "agPane";
            m_AgPanel.Size = new System.Drawing.Size(this.ClientRectangle.Width, (int)AGPANELHEIGHT);
            m_AgPanel.TabIndex = 9;
            m_AgPanel.ResumeLayout(false);

            //Add controls to pane
            Controls.Add(m_MiddlePanel);
            Controls.Add(m_TopPanel);       

            // Tooltips are set on both upper buttons and on OK, whose tooltip reuses its button
            // text.
            toolTip1 = new ToolTip();
            //Add tool tips to panels
            string toolTipText = Resources.update_tooltip_text;
            toolTip1.SetToolTip(m_updateButton, toolTipText);

            toolTipText = Resources.systemInfo_tooltip_text;
            toolTip1.SetToolTip(m_systemInfoButton, toolTipText);
            toolTip1.SetToolTip(m_okButton, Resources.ok_button_text);

            // Inner panels resume first and the form last, so the form's own layout pass sees the
            // panels at their final sizes.
            m_TopPanel.ResumeLayout(false);
            m_MiddlePanel.ResumeLayout(false);
            m_MiddlePanel.PerformLayout();

            ResumeLayout(false);
            PerformLayout();

            // Same arithmetic as updateString's maxLength: update button x minus the version
            // label's right edge and gap. With the button at 514, the label at 20 and a bold width
            // of 48, errorLen is 514 - (20 + 48 + 10) = 436.
            newFont = new System.Drawing.Font(c_GenericTextFont, System.Drawing.FontStyle.Bold);
            int dim1 = (int)System.Math.Ceiling(graph.MeasureString(m_versionLabel.Text, newFont).Width);
            errorLen = m_updateButton.Location.X - (m_versionLabel.Location.X + dim1 + VERSIONLABELGAP);
            // The window title comes from the branding helper's brand name.
            Text = BrandingHelper.BrandingHelper.BrandName; 
            FormClosed += new FormClosedEventHandler(PrefPanel_FormClosed);

            // Final background: white, or the system window colour in high contrast mode.
            BackColor = PanelBackCol;
            graph.Dispose();
        }

        /// <summary>
        /// Returns a 2-pixel-high label with a Fixed3D border, which draws as a sunken line from x
        /// to the given right edge.
        /// </summary>
        private static System.Windows.Forms.Label HorizontalDivider(int width, int x, int y)
        {
            return new System.Windows.Forms.Label()
            {
                AutoSize = false,
                Size = new System.Drawing.Size(width - x, 2),
                Location = new System.Drawing.Point(x, y),
                BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D
            };
        }
        #endregion Constructors

        #region  Methods

        /// <summary>
        /// Passes on FormClosed through formClosed, with the original FormClosedEventArgs as the
        /// arguments.
        /// </summary>
        void PrefPanel_FormClosed(object sender, FormClosedEventArgs e)
        {
            EventHandler handler = formClosed;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Passes the click on to UpdateButtonClicked; an exception from a subscriber is logged
        /// with its message and not rethrown, so the UI keeps running.
        /// </summary>
        private void updateButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (UpdateButtonClicked != null) UpdateButtonClicked(sender, e);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("updateButton_Click failed" + ex.Message);
            }
        }

        /// <summary>
        /// Same relay pattern for the system info button.
        /// </summary>
        private void sysInfoButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (SystemInfoButtonClicked != null) SystemInfoButtonClicked(sender, e);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("sysInfoButton_Click failed" + ex.Message);
            }
        }

        /// <summary>
        /// Same relay pattern for OK inside the gateway panel.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (OkButtonClicked != null) OkButtonClicked(sender, e);
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("okButton_Click failed" + ex.Message);
            }
        }

        /// <summary>
        /// Sends the selected gateway as text to AgSelectionChanged. The OK button is enabled after
        /// the try block, so a failing subscriber still enables it. Setting SelectedIndex during
        /// expansion also runs this handler, which is why OnLoad disables OK again.
        /// </summary>
        private void agSelection_Changed(object sender, EventArgs e)
        {
            try
            {
                if (AgSelectionChanged != null) AgSelectionChanged((sender as ComboBox).SelectedItem.ToString());
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("agSelection_Changed failed" + ex.Message);
            }
            m_okButton.Enabled = true;
        }

        /// <summary>
        /// Hover colour for any link wired to it; in high contrast mode the system link colour is
        /// left alone.
        /// </summary>
        void linkLabel_MouseEnter(object sender, EventArgs e)
        {
            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn) 
                (sender as LinkLabel).LinkColor = Color.FromArgb(255, Color.FromArgb(21603));
        }

        /// <summary>
        /// Restores the normal link colour set when the link was created.
        /// </summary>
        void linkLabel_MouseLeave(object sender, EventArgs e)
        {
            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn)
                (sender as LinkLabel).LinkColor = Color.FromArgb(255, Color.FromArgb(357770));
        }

        /// <summary>
        /// Toggles the plugin area. Expanding asks advanceLinkClicked for plugins and gateways,
        /// lays out links two per row, optionally shows the gateway panel, and grows the form.
        /// Collapsing removes those controls and shrinks the form. Nothing happens without a
        /// subscriber, and a thrown exception skips the m_bExpanded flip.
        /// </summary>
        private void advanceLink_Click(object sender, EventArgs e)
        {
            List<PluginType> list;
            string[] agList;
            uint selectedIndex;
            int offset = 0;
            
            try
            {
                if (advanceLinkClicked != null)
                {
                    if (!m_bExpanded)
                    {
                        // The out values carry the gateway names (or null for no gateway panel)
                        // and the index to preselect.
                        list = advanceLinkClicked(out agList, out selectedIndex);
                        m_labelList = new List<LinkLabel>(list.Count);

                        // i is declared outside the loop because after it i equals list.Count,
                        // which the height offset below uses.
                        int i = 0;
                        int x = labelStartX;
                        int y = labelStartY + 10;
                        Graphics graph = CreateGraphics();

                        for (i = 0; i < list.Count; i++)
                        {
                            // The same handler serves both a mouse click and the Return key on the
                            // link; Tag carries the plugin store string that pluginLabel_Click
                            // passes on.
                            LinkLabelEx label = new LinkLabelEx(new EventHandler(pluginLabel_Click));
                            label.AutoSize = true;
                            label.Name = list[i].name;
                            label.TabStop = true;
                            label.Text = list[i].prefLabel;
                            label.Tag = list[i].pluginStore;
                            label.Enabled = list[i].isEnabled;
                            label.Click += new EventHandler(pluginLabel_Click);
                            label.MouseEnter += new EventHandler(linkLabel_MouseEnter);
                            label.MouseLeave += new EventHandler(linkLabel_MouseLeave);
                            if (!Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn) 
                            {
                                label.LinkColor = Color.FromArgb(255, Color.FromArgb(357770));
                                label.ActiveLinkColor = Color.FromArgb(255, Color.FromArgb(357770));
                            }                             
                            label.Font = LabelFont;

                            SizeF size1 = graph.MeasureString(label.Text, LabelFont);
                            // Even indexes start a new row at the left column and move y down by
                            // that link's text height; odd indexes go to the half-width column on
                            // the same row. With base y 62 and 15-pixel text, link 0 is at (23,
                            // 77), link 1 at (half width, 77) and link 2 at (23, 92).
                            if (i % 2 == 0)
                            {
                                x = labelStartX;
                                y += (int)Math.Ceiling(size1.Height);
                            }
                            else
                            {
                                x = m_MiddlePanel.Size.Width / 2; 
                            }
                            label.Location = new System.Drawing.Point(x, y);
                            m_labelList.Add( label );
                            m_MiddlePanel.Controls.Add(label);
                        }
                        // Growth is one LabelFont line per plugin beyond the first: 5 plugins with
                        // 15-pixel lines give 4 * 15 = 60.
                        SizeF size = graph.MeasureString(Resources.version_label, LabelFont);
                        offset = (i - 1) * (int)size.Height;
                        if (agList != null)
                        {
                            m_bAgComboPresent = true;
                            // The gateway panel goes one row pitch below the plugin block, e.g. 52
                            // + 60 + 32 = 144. The growth becomes that y plus the panel's extra
                            // height, 144 + 80 - 50 = 174.
                            int y1 = labelStartY + offset + (labelMargin + labelWidth);
                            offset = y1 + (int)AGPANELHEIGHT - (int)MIDDLEPANELHEIGHT;
                            m_AgPanel.Location = new System.Drawing.Point(0, y1);
                            int j = 0;
                            // Gateway names are copied until the first null entry, so the array is
                            // expected to end with one.
                            while (agList[j] != null)
                                m_AgCombo.Items.Add(agList[j++]);
                            // Setting the index raises SelectedIndexChanged, which runs
                            // agSelection_Changed and reports the preselected gateway.
                            m_AgCombo.SelectedIndex = (int)selectedIndex;
                            m_MiddlePanel.Controls.Add(m_AgPanel);
                        }
                        // The Fill panel follows the form, so growing the client height makes room
                        // for the links and gateway panel.
                        ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height + offset);
                        graph.Dispose();
                    }
                    else
                    {
                        // Removes only the links recorded on the last expand.
                        for(int j = 0; j < m_labelList.Count; j++)
                            m_MiddlePanel.Controls.Remove(m_labelList[j]);
                        // Shrinks by one 32-pixel row pitch per link beyond the first; when the
                        // gateway panel was shown its position and extra height are added, and its
                        // items are cleared so the next expand does not duplicate them.
                        offset = (m_labelList.Count - 1) * (labelMargin + labelWidth);
                        if (m_bAgComboPresent)
                        {
                            offset = labelStartY + offset + (labelMargin + labelWidth) + (int)AGPANELHEIGHT - (int)MIDDLEPANELHEIGHT;
                            m_bAgComboPresent = false;
                            m_AgCombo.Items.Clear();
                            m_MiddlePanel.Controls.Remove(m_AgPanel);
                        }                        
                        ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height - offset);
                    }
                    m_bExpanded = !m_bExpanded;
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("advanceLink_Click failed" + ex.Message);
            }
        }

        /// <summary>
        /// Asks PluginLabelClicked for a context menu for the clicked plugin's store string. A
        /// non-empty menu appears at the cursor when the cursor is inside the form's desktop
        /// bounds. Otherwise, as after a Return key press with the pointer elsewhere, it appears at
        /// the label's location.
        /// </summary>
        private void pluginLabel_Click(object sender, EventArgs e)
        {
            try
            {
                LinkLabel label = sender as LinkLabel;
                if (PluginLabelClicked != null)
                {
                    ContextMenu menu = PluginLabelClicked((string)label.Tag, this);
                    if (menu.MenuItems.Count > 0)
                    {
                        if (DesktopBounds.Contains(Cursor.Position))
                        {
                            menu.Show(this, this.PointToClient(Cursor.Position));
                        }
                        else
                        {
                            menu.Show(this, label.Location);
                        }
                    }
                    menu = null;
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("pluginLabel_Click failed" + ex.Message);
            }
        }

        /// <summary>
        /// Passes on the notices link activation; unlike the button relays it has no try/catch, so
        /// a subscriber exception propagates.
        /// </summary>
        private void copyrightLink_Click(object sender, EventArgs e)
        {
            if (copyRightLinkClicked != null)
            {
                copyRightLinkClicked(sender, e);
            }
        }

        /// <summary>
        /// Only false has an effect: it removes the update button and the update-check row. True
        /// leaves the form unchanged.
        /// </summary>
        public void enableUpdateButton(bool enable)
        {
            if (!enable)
            {
                m_TopPanel.Controls.Remove(m_updateButton);
                removeUpdateCheck(true);
            }
        }

        public void removeUpdateCheck(bool remove)
        {
            if ( remove && m_TopPanel.Controls.Contains(m_updateCheckLabel))
            {
                m_TopPanel.SuspendLayout();
                m_TopPanel.Controls.Remove(m_updateCheckLabel);
                m_TopPanel.Size = new System.Drawing.Size(m_TopPanel.Width, m_TopPanel.Height - (2 * linegap));
                ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height - (2 * linegap));
                m_copyrightLabelY -= 2 * linegap;
                m_copyrightLabel.Location = new System.Drawing.Point(m_copyrightLabel.Location.X, m_copyrightLabelY);
                m_copyrightLink.Location = new System.Drawing.Point(m_copyrightLink.Location.X, m_copyrightLabelY + linegap);
                m_TopPanel.ResumeLayout(false);
                PerformLayout();
            }
        }
        #endregion Methods

        #region  Properties
        /// <summary>
        /// Setting stores the text and shows it in the version info label at once, without thread
        /// marshalling.
        /// </summary>
        public string versionString
        {
            get { return verInfo; }
            set
            {
                verInfo = value;
                m_versionInfoLabel.Text = value;
            }
        }

        /// <summary>
        /// Non-empty text is shortened to fit between the version label and the update button
        /// before it is stored and shown. Null or empty text instead removes the update-check row,
        /// and the label text is set afterwards either way. The stored value is the shortened text.
        /// </summary>
        public string updateString
        {
            get { return updateCheckInfo; }
            set
            {
                if (value != "" && value != null)
                {
                    Graphics graph = CreateGraphics();

                    Font font = new System.Drawing.Font(c_GenericTextFont, System.Drawing.FontStyle.Bold);

                    int dim1 = (int)Math.Ceiling(graph.MeasureString(m_versionLabel.Text, font).Width);
                    // Same width formula as errorLen, recomputed here from current positions.
                    int maxLength = m_updateButton.Location.X - (m_versionLabel.Location.X + dim1 + VERSIONLABELGAP);

                    int dim2 = (int)Math.Ceiling(graph.MeasureString(value, c_GenericTextFont).Width);

                    // Each pass cuts the text back to its last space (or, with no space, drops the
                    // last four characters), trims it and appends "...", then measures again. It
                    // repeats until the text fits in maxLength or only the ellipsis is left. The
                    // ellipsis a pass appends is removed by the next pass along with the text
                    // before it.
                    while (dim2 > maxLength && value.Length > 3)
                    {
                        // For example, with "Update available now" too wide, the last space is at
                        // index 16, giving "Update available...". If that is still too wide, the
                        // space at index 6 gives "Update...". With no space left, 9 - 4 = 5
                        // characters give "Updat...". A space at index 0 counts as no space.
                        int loc = value.LastIndexOf(" ", value.Length);
                        value = string.Format("{0}...", value.Substring(0, (loc > 0 ? loc : value.Length - 4)).Trim());
                        dim2 = (int)Math.Ceiling(graph.MeasureString(value, c_GenericTextFont).Width);
                    }

                    graph.Dispose();
                }
                else if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(delegate() { removeUpdateCheck(true); }));
                else
                    removeUpdateCheck(true);

                // Measuring runs on the calling thread; only the label change is marshalled to the
                // UI thread when needed.
                updateCheckInfo = value;
                MethodInvoker action = delegate()
                {
                    m_updateCheckLabel.Text = value; 
                };
             
                if (InvokeRequired)
                {
                    BeginInvoke(action);
                }
                else
                    action();
                    
            }   
        }

        /// <summary>
        /// Setting rebuilds the update error pane from scratch. It removes any previous pane by its
        /// name, resets the info panel and form to their base sizes, lists each error's numbered
        /// text and message, and grows the layout to fit. The rebuild also resets any growth from
        /// the plugin expansion to the base client size.
        /// </summary>
        public List<LogError> updateInfo
        {
            get { return m_updateInfo; }
            set
            {
                try
                {
                    MethodInvoker info = delegate()
                    {
                        m_updateInfo = value;
                        // The pane is found by the fixed name "mastererrorpane" given below, so a
                        // second assignment replaces the first pane instead of stacking another.
                        if (m_TopPanel.Controls.ContainsKey("mastererrorpane"))
                        {
                            Panel prevErrorPane = null;
                            prevErrorPane = m_TopPanel.Controls["mastererrorpane"] as Panel;
                            m_TopPanel.Controls.Remove(prevErrorPane);
                        }

                        int len = 0;
                        int offset = 0;
                        m_TopPanel.Size = new System.Drawing.Size(m_TopPanel.Size.Width, (int)TOPPANELHEIGHT);
                        ClientSize = new System.Drawing.Size(CLIENTWIDTH, CLIENTHEIGHT);
                        m_copyrightLabelY = MARGINTOP + 3 * linegap;

                        // An empty list adds no pane but still resets the sizes and adds linegap
                        // to the form height.
                        if (value.Count > 0)
                        {
                            Graphics errorGraph = CreateGraphics();

                            Panel errorPane = new Panel();
                            errorPane.Location = new System.Drawing.Point(versionInfoLabelStartX, m_copyrightLabelY);
                            errorPane.Size = new System.Drawing.Size(errorLen, errorpaneHeight);
                            errorPane.MaximumSize = new System.Drawing.Size(errorLen, errorpaneHeight);
                            errorPane.AutoScroll = true;
                            errorPane.Name = "mastererrorpane";
                            errorPane.SuspendLayout();
                            // The heading is measured with wrapping at errorLen; its height plus 5
                            // pixels is where the first entry starts.
                            FormattedLabel upadaeErrorTitle = new FormattedLabel("errorTitle", Resources.plugins_update_errors, 0, 0, c_GenericTextFont);
                            upadaeErrorTitle.ForeColor = GenericTitleLabelColor;
                          
                            SizeF titleStringSize = errorGraph.MeasureString(Resources.plugins_update_errors, c_GenericTextFont, errorLen);
                            errorPane.Controls.Add(upadaeErrorTitle);
                            len += (int)Math.Ceiling(titleStringSize.Height) + 5;

                            // Each entry is a sub-panel holding its numbered title and its
                            // message, each a wrapped label capped at errorLen wide. The
                            // sub-panel's height is the two wrapped heights measured at that
                            // width, and 10 pixels separate entries.
                            for (int i = 0; i < m_updateInfo.Count; i++)
                            {
                                Panel pane = new Panel();
                                int paneHeight = 0;
                                string title = (i + 1).ToString() + ".  " + m_updateInfo[i].Text;
                                FormattedLabel errorTitle = new FormattedLabel("textTitle", title, 0, paneHeight, c_GenericTextFont);
                                errorTitle.MaximumSize = new System.Drawing.Size(errorLen, 0);
                                errorTitle.AutoSize = true;
                                errorTitle.ForeColor = GenericTitleLabelColor;
                                titleStringSize = errorGraph.MeasureString(title, c_GenericTextFont, errorLen);
                                paneHeight += (int)Math.Ceiling(titleStringSize.Height);
                                FormattedLabel errorDetail = new FormattedLabel("textTitle", m_updateInfo[i].Message, 0, paneHeight, c_GenericTextFont);
                                errorDetail.MaximumSize = new System.Drawing.Size(errorLen, 0);
                                errorDetail.AutoSize = true;
                                errorDetail.ForeColor = GenericTitleLabelColor;
                                titleStringSize = errorGraph.MeasureString(m_updateInfo[i].Message, c_GenericTextFont, errorLen);
                                paneHeight += (int)Math.Ceiling(titleStringSize.Height);
                                pane.Location = new System.Drawing.Point(0, len);
                                pane.Size = new System.Drawing.Size(errorLen, paneHeight);
                                len += paneHeight;
                                pane.Controls.Add(errorTitle);
                                pane.Controls.Add(errorDetail);
                                len += 10;
                                errorPane.Controls.Add(pane);
                            }

                            offset = errorpaneHeight;
                            // The gap after the last entry is taken back. For one entry with 13 +
                            // 26 pixels of text after an 18-pixel heading, len is 18 + 39 + 10 -
                            // 10 = 57.
                            if (len != 0)
                                len -= 10;

                            // Content shorter than 100 pixels shrinks the pane to fit; taller
                            // content keeps the 100-pixel cap and scrolls. In the example the
                            // offset is 57 + 18 = 75, so the form becomes 248 + 75 + 18 = 341
                            // high.
                            if (len < errorpaneHeight)
                            {
                                errorPane.Size = new System.Drawing.Size(errorLen, len);
                                offset = len;
                            }
                            offset += linegap;
                            errorPane.ResumeLayout(true);
                            m_TopPanel.Controls.Add(errorPane);
                            errorGraph.Dispose();
                        }
                        m_TopPanel.Size = new System.Drawing.Size(m_TopPanel.Size.Width, m_TopPanel.Size.Height + offset);
                        ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height + offset + linegap);

                        m_copyrightLabelY += offset;
                        m_copyrightLabel.Location = new System.Drawing.Point(m_copyrightLabel.Location.X, m_copyrightLabelY);
                        m_copyrightLink.Location = new System.Drawing.Point(m_copyrightLink.Location.X, m_copyrightLabelY + linegap);
                        m_TopPanel.PerformLayout();
                        PerformLayout();
                    };
                    // All of the control work above runs on the UI thread. The try/catch covers
                    // the delegate only when it runs synchronously here.
                    if (InvokeRequired)
                    {
                        BeginInvoke(info);
                    }
                    else
                        info();

                }
                catch (Exception ex)
                {
                    Tracer.WriteLine("Error while generating update Pane :" + ex.Message);
                }
            }
        }

        /// <summary>
        /// The colour properties return system colours in high contrast mode and fixed RGB values
        /// otherwise; they are read each time, so controls built later follow the current mode.
        /// </summary>
        public static Color PanelBackCol
        {
            get { return Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn ? SystemColors.Window : Color.FromArgb(0xFF, 0xFF, 0xFF); }
        }
        public static Color LinkCol
        {
            get { return Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn ? SystemColors.HotTrack : Color.FromArgb(0x00, 0x8C, 0xBF); }
        }
        public static Color GenericTextHighlight
        {
            get { return Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn ? SystemColors.HighlightText : Color.Black; }
        }
        public static Color GenericTextCol
        {
            get { return Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn ? SystemColors.WindowText : Color.Black; }
        }
        public static Color GenericTitleCol
        {
            get { return Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn ? SystemColors.WindowText : Color.FromArgb(0x0B, 0x4A, 0x8A); }
        }
        /// <summary>
        /// Expands the plugin area once when the form loads. An AutoSize-widened system info button
        /// is shifted left by its extra width, e.g. 100 - 86 = 14 pixels, so its right edge stays
        /// aligned. OK is disabled again because preselecting a gateway during expansion enabled
        /// it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            advanceLink_Click(null, null);
            this.m_systemInfoButton.Left -= ((this.m_systemInfoButton.Width - BUTTONWIDTH) > 0 ? (this.m_systemInfoButton.Width - BUTTONWIDTH) : 0);
            m_okButton.Enabled = false;
        }
        public static Color GenericLabelColor
        {
            get { return Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn ? SystemColors.WindowText : Color.FromArgb(255, Color.FromArgb(0x333333)); }
        }
        /// <summary>
        /// Red colour for update error text outside high contrast mode.
        /// </summary>
        public static Color GenericTitleLabelColor
        {
            get { return Obrotro.WinFormsControls.Accessibility.IsHighContrastModeOn ? SystemColors.WindowText : Color.Red; }
        }
        #endregion Properties

        #region EmbeddedClasses

        /// <summary>
        /// A formatted Button for the UI
        /// </summary>
        public class FormattedButton : Button
        {
            /// <summary>
            /// Construct a new FormattedLabel
            /// </summary>
            /// <param name="name">The Name of the label. Use null if no name required</param>
            /// <param name="text">The Text of the label. Use null if no text required</param>
            /// <param name="width">The width of the label</param>
            /// <param name="height">The height of the label</param>
            /// <param name="x">The x co-ordinate of the label</param>
            /// <param name="y">The y co-ordinate of the label</param>
            /// <param name="enabled">The enabled status of the button</param>
            /// <param name="clicked">Function to be called when the button is clicked</param>  
            public FormattedButton(string name, string text, int width, int height, int x, int y, bool enabled, EventHandler clicked)
            {
                // AutoSize with MinimumSize lets the button grow for longer localized text but
                // never shrink below the given width and height.
                this.Name = name;
                this.Text = text;
                this.UseMnemonic = true;
                this.Enabled = enabled;
                this.Location = new System.Drawing.Point(x, y);
                // Font and text colour come from MainView's shared statics, so buttons follow the
                // form's text styling and high contrast setting.
                this.Font = MainView.c_GenericTextFont;
                this.ForeColor = MainView.GenericTextCol;
                this.AutoSize = true;
                this.MinimumSize = new System.Drawing.Size(width, height);
                this.UseCompatibleTextRendering = false;
                this.UseVisualStyleBackColor = true;
                this.Click += new System.EventHandler(clicked);
            }
        }


        /// <summary>
        /// A formatted Link (use to go to a url) for the UI
        /// </summary>
        public class FormattedLink : LinkLabel
        {
            /// <summary>
            /// Construct a new FormattedButton 
            /// </summary>
            /// <param name="name">The Name of the button. Use null if no name required</param>
            /// <param name="text">The Text of the button. Use null if no text required</param>
            /// <param name="x">The x co-ordinate of the button</param>
            /// <param name="y">The y co-ordinate of the button</param>
            /// <param name="linkClicked">Function to be called when the button is clicked
            /// signature must follow LinkLabelLinkClickedEventHandler event handeler signature
            /// </param>    
            public FormattedLink(string name, string text, int x, int y, LinkLabelLinkClickedEventHandler linkClicked)
            {
                // Normal and active link colours both come from LinkCol, so the link does not
                // change colour when clicked.
                this.Name = name;
                this.Font = MainView.c_GenericTextFont;
                this.AutoSize = true;
                this.UseMnemonic = true;
                this.UseCompatibleTextRendering = false;
				this.LinkColor = MainView.LinkCol;
                this.ActiveLinkColor = MainView.LinkCol;
                this.Text = text;
                this.Location = new System.Drawing.Point(x, y);
                this.LinkClicked += new LinkLabelLinkClickedEventHandler(linkClicked);
            }
        }

        /// <summary>
        /// A simple label for the UI
        /// </summary>
        public class FormattedLabel : FontProvider.AntiAliasLabel
        {
            /// <summary>
            /// Set the particular property of the label
            /// </summary>
            /// <param name="name">The Name of the label. Use null if no name required</param>
            /// <param name="text">The Text of the label. Use null if no text required</param>
            /// <param name="x">The x co-ordinate of the button</param>
            /// <param name="y">The y co-ordinate of the button</param>               
            private void Set(string name, string text, int x, int y)
            {
                //labels, links and all text of smaller size than title text should use C_GenericTextFont
                TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                // The three Set overloads differ only in font and colour: default font and text
                // colour, a given font, or a given font and colour. Each enables mnemonics and
                // auto-sizing.
                this.Name = name;
                this.Font = MainView.c_GenericTextFont;
                this.AutoSize = true;
                this.UseMnemonic = true;
                this.ForeColor = MainView.GenericTextCol;
                this.Text = text;
                this.Location = new System.Drawing.Point(x, y);
            }

            private void Set(string name, string text, int x, int y, System.Drawing.Font _font)
            {
                TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                this.Name = name;
                this.Font = _font;
                this.AutoSize = true;
                this.UseMnemonic = true;
                this.ForeColor = MainView.GenericTextCol;
                this.Text = text;
                this.Location = new System.Drawing.Point(x, y);
            }

            private void Set(string name, string text, int x, int y, System.Drawing.Font _font, System.Drawing.Color col)
            {
                TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                this.Name = name;
                this.Font = _font;
                this.AutoSize = true;
                this.UseMnemonic = true;
                this.ForeColor = col;
                this.Text = text;
                this.Location = new System.Drawing.Point(x, y);
            }


            /// <summary>
            /// Construct a new generic FormattedLabel
            /// </summary>
            /// <param name="name">The Name of the label. Use null if no name required</param>
            /// <param name="text">The Text of the label. Use null if no text required</param>
            /// <param name="x">The x co-ordinate of the label</param>
            /// <param name="maxWidth">The max width of the label</param>
            /// <param name="y">The y co-ordinate of the label</param>   
            public FormattedLabel(string name, string text, int x, int maxWidth, int y)
            {
                // Here the third argument is maxWidth and the fifth is y, unlike the other
                // overloads. The label gets a fixed size: width maxWidth - x, height lines *
                // max(20, font height). With maxWidth 400, x 20 and a 13-pixel font, three wrapped
                // lines give 380 x 60.
                int dim = 20;
                this.AutoSize = false;
                this.UseMnemonic = true;
                this.Name = name;
                this.Text = text;
                this.Location = new System.Drawing.Point(x, y);
                this.Font = MainView.c_GenericTextFont;
                if (dim < Font.Height)
                    dim = Font.Height;

                int charactersFitted;
                int linesFilled;

                // Wrapped text is measured in a box maxWidth - x wide and 800 high; only the
                // filled line count is used for the height.
                using (Graphics g = CreateGraphics())
                {
                    SizeF layoutSize = new SizeF(maxWidth - x, 800);
                    StringFormat stringFormat = new StringFormat();
                    SizeF stringSize = g.MeasureString(text, Font, layoutSize, stringFormat, out charactersFitted, out linesFilled);
                    Size stringSizeInClose = stringSize.ToSize();

                    this.Size = new System.Drawing.Size(maxWidth - x, linesFilled * dim);
                }

                this.ForeColor = MainView.GenericTextCol;
                this.UseCompatibleTextRendering = false;
                this.ForeColor = MainView.GenericTextCol;
            }



            /// <summary>
            /// Construct a new generic label
            /// </summary>
            /// <param name="name">The Name of the label. Use null if no name required</param>
            /// <param name="text">The Text of the label. Use null if no text required</param>
            /// <param name="x">The x co-ordinate of the button</param>
            /// <param name="y">The y co-ordinate of the button</param> 
            public FormattedLabel(string name, string text, int x, int y)
            {
                Set(name, text, x, y);
            }

            /// <summary>
            /// Construct a new generic label
            /// </summary>
            /// <param name="name">The Name of the label. Use null if no name required</param>
            /// <param name="text">The Text of the label. Use null if no text required</param>
            /// <param name="x">The x co-ordinate of the button</param>
            /// <param name="y">The y co-ordinate of the button</param> 
            public FormattedLabel(string name, string text, int x, int y, int maxWidth, int maxHeight)
            {
                // The maximum size caps auto-sizing, so long text wraps within maxWidth and is cut
                // off past maxHeight.
                Set(name, text, x, y);
                this.MaximumSize = new System.Drawing.Size(maxWidth, maxHeight);
            }

            /// <summary>
            /// Construct a new generic label
            /// </summary>
            /// <param name="name">The Name of the label. Use null if no name required</param>
            /// <param name="text">The Text of the label. Use null if no text required</param>
            /// <param name="x">The x co-ordinate of the button</param>
            /// <param name="y">The y co-ordinate of the button</param>  
            /// <param name="_font">The font used</param>  
            public FormattedLabel(string name, string text, int x, int y, System.Drawing.Font _font)
            {
                Set(name, text, x, y, _font);
            }

            /// <summary>
            /// Construct a new generic label
            /// </summary>
            /// <param name="name">The Name of the label. Use null if no name required</param>
            /// <param name="text">The Text of the label. Use null if no text required</param>
            /// <param name="x">The x co-ordinate of the button</param>
            /// <param name="y">The y co-ordinate of the button</param>  
            /// <param name="_font">The font used</param>  
            /// <param name="col">The font colour used</param>  
            public FormattedLabel(string name, string text, int x, int y, System.Drawing.Font _font, System.Drawing.Color col)
            {
                Set(name, text, x, y, _font, col);
            }
        }

        /// <summary>
        /// A label that can take keyboard focus, draws a focus rectangle while focused, and calls
        /// m_EnterEventHandler when Return is released on it.
        /// </summary>
        public class FormattedLabelSelecatble : FormattedLabel
        {
            /// <summary>
            /// Assigned by the caller after construction; when null, Return does nothing.
            /// </summary>
            public EventHandler m_EnterEventHandler;

            public FormattedLabelSelecatble(string name, string text, int x, int y, System.Drawing.Font _font)
                : base(name, text, x, y, _font)
            {
                // Without the Selectable style and TabStop a label cannot receive focus, so the
                // tab order and the focus rectangle would not work.
                this.SetStyle(ControlStyles.Selectable, true);
                this.TabStop = true;
            }

            /// <summary>
            /// Focus is taken before the base handler runs so a click selects the label like a
            /// keyboard tab would.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                //set the focus when clicked
                Focus();
                base.OnMouseDown(e);
            }

            /// <summary>
            /// Returning true for the arrow keys makes them reach this control as key events
            /// instead of moving focus away.
            /// </summary>
            protected override bool IsInputKey(Keys keyData)
            {
                //override keys else this label will lose focus on tab
                if (keyData == Keys.Up || keyData == Keys.Down)
                {
                    return true;
                }
                if (keyData == Keys.Left || keyData == Keys.Right)
                {
                    return true;
                }

                return base.IsInputKey(keyData);
            }

            #region start conditions checking

            /// <summary>
            /// Invalidating on focus changes repaints the label so the focus rectangle appears or
            /// disappears.
            /// </summary>
            protected override void OnEnter(EventArgs e)
            {
                Invalidate();
                base.OnEnter(e);
            }

            /// <summary>
            /// Return is consumed here and not passed to the base handler; all other keys go on
            /// normally.
            /// </summary>
            protected override void OnKeyUp(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return)
                {
                    if (m_EnterEventHandler != null)
                    {
                        m_EnterEventHandler(this, new System.EventArgs());
                    }
                }
                else
                {
                    base.OnKeyUp(e);
                }
            }

            protected override void OnLeave(EventArgs e)
            {
                Invalidate();
                base.OnLeave(e);
            }

            /// <summary>
            /// The focus rectangle is drawn over the normal label painting, around the whole client
            /// area.
            /// </summary>
            protected override void OnPaint(PaintEventArgs pe)
            {
                base.OnPaint(pe);
                if (this.Focused)
                {
                    Rectangle r = base.ClientRectangle;
                    ControlPaint.DrawFocusRectangle(pe.Graphics,
                                                    r);
                }
            }
            #endregion
        }

        /// <summary>
        /// A formatted Combo Box for the UI
        /// </summary>
        public class FormattedComboBox : System.Windows.Forms.ComboBox
        {
            /// <summary>
            /// Construct a new FormattedComboBox
            /// </summary>
            /// <param name="name">The Name of the Combobox. Use null if no name required</param>
            /// <param name="text">The Text of the Combobox. Use null if no text required</param>
            /// <param name="items">The Items in the Combobox</param>
            /// <param name="x">The x co-ordinate of the button</param>
            /// <param name="y">The y co-ordinate of the button</param> 
            /// <param name="itemChanged">Function to be called when the selection has changed
            /// signature must follow EventHandler event handeler signature</param> 
            /// <param name="width">Width of the combobox</param>
            public FormattedComboBox(System.Windows.Forms.Control container, string name, string text, string[] items, int x, int y, EventHandler itemChanged, int width)
            {
                // Builds a companion label for the combo's text inside the given container and
                // keeps it in Tag. The combo is shifted right past that label, and the label's
                // Enabled state follows the combo's. The text argument must not be null because
                // its length is read.
                this.Font = MainView.c_GenericTextFont;
                this.Height = Font.Height;
                FontProvider.AntiAliasLabel label = new FontProvider.AntiAliasLabel();
                label.Font = MainView.c_GenericTextFont;
                label.AutoSize = true;
                label.UseMnemonic = false;
                label.UseCompatibleTextRendering = false;
                label.ForeColor = MainView.GenericTextCol;
                label.Text = text;
                // The label's y is offset from the combo's y by half the difference between the
                // combo and label heights.
                label.Location = new System.Drawing.Point(x, (int)(y - (((int)Height - label.Height) / 2)));
                container.Controls.Add(label);
                Tag = label;
                int textWidth;
                // The label width is rounded up to the next multiple of 25 for the combo's x
                // offset: a 60-pixel label gives 25 * (2 + 1) = 75, and exactly 50 also gives 75.
                // Empty text gives 0.
                if (text.Length > 0)
                    textWidth = 25 * (label.Width / 25 + 1);
                else
                    textWidth = 0;
                this.Name = name;
                this.Font = MainView.c_GenericTextFont;
                this.ForeColor = MainView.GenericTextCol;
                this.Width = width;
                
                int i = 0;
                // Items are copied until the first null entry, so a non-null array must contain
                // one.
                if (items != null)
                    while (items[i] != null)
                        this.Items.Add(items[i++]);

                this.Location = new System.Drawing.Point(x + textWidth, y);
                this.SelectedIndexChanged += new EventHandler(itemChanged);
                this.EnabledChanged += new EventHandler(FormattedComboBox_EnabledChanged);
            }

            /// <summary>
            /// Keeps the companion label greyed out together with the combo; Tag must still hold
            /// that label.
            /// </summary>
            void FormattedComboBox_EnabledChanged(object sender, EventArgs e)
            {
                ((FontProvider.AntiAliasLabel)Tag).Enabled = this.Enabled;
            }
        }

        /// <summary>
        /// A link label that raises the constructor-given handler once per Return press, with a
        /// link spanning all of its text.
        /// </summary>
        public class LinkLabelEx : LinkLabel
        {
            private EventHandler m_itemEntered;
            /// <summary>
            /// Set on each previewed Return key down and cleared when the key-up is handled, so a
            /// single press raises the handler only once. It starts true so the first Return works
            /// even before a preview.
            /// </summary>
            private bool isValid = true;
            public LinkLabelEx(EventHandler itemEntered)
            {
                this.Font = MainView.c_GenericTextFont;
                this.AutoSize = true;
                this.UseMnemonic = true;
                m_itemEntered = itemEntered;
            }

            protected override void OnKeyUp(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return && isValid)
                {
                    // The key-up is marked handled and suppressed so the base LinkLabel does not
                    // process this Return as well.
                    e.SuppressKeyPress = true;
                    isValid = false;
                    e.Handled = true;
                    if (m_itemEntered != null)
                    {
                        m_itemEntered(this, new LinkLabelLinkClickedEventArgs(new LinkLabel.Link(0, Text.Length)));
                    }
                }
                else
                {
                    base.OnKeyUp(e);
                }
            }

            protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
            {
                if (e.KeyCode == Keys.Return)
                {
                    isValid = true;
                }
                base.OnPreviewKeyDown(e);
            }
        }

        #endregion EmbeddedClasses

        /// <summary>
        /// Disposes the components container when it was created, then lets the form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Base form setup: fixed dialog border, no maximize button, centred on screen, font-based
        /// scaling. The client size given here is replaced by the constructor. Branding is applied
        /// last so it acts on the configured form.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MainView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(693, 444);
            this.ForeColor = System.Drawing.SystemColors.MenuText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainView";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, true);
        }
    }
}
