#region Using Directives

using System;
using System.Xml;

#endregion

/// <summary>
/// Each typed property is built fresh from its node's text on every read. Changes to a returned
/// object persist only after it is assigned back.
/// </summary>
public sealed class RuntimeSettings : SettingsStore
{
    public ConfigNode RootNode;
    public ConfigNode ModeNode;
    public ConfigNode CategoryNode;
    public ConfigNode DisplayNode;
    public ConfigNode OrderNode;
    public ConfigNode ScopeNode;
    public ConfigNode AlignmentNode;
    public ConfigNode RenderNode;
    public ConfigNode KindNode;
    public ConfigNode LayoutNode;
    public ConfigNode BehaviorNode;
    public ConfigNode ThemeNode;
    public ConfigNode AstNode;
    public ConfigNode PaletteNode;
    public ConfigNode BlockingNode;
    public ConfigNode PrimaryNode;
    public ConfigNode SecondaryNode;
    public ConfigNode TertiaryNode;
    public ConfigNode OrderingNode;
    public ConfigNode ScopeValueNode;
    public ConfigNode AlignmentValueNode;
    public ConfigNode RenderValueNode;
    public ConfigNode LayoutValueNode;
    public ConfigNode BehaviorValueNode;
    public ConfigNode DisplayValueNode;
    public ConfigNode FormatValueNode;
    public ConfigNode ThemeValueNode;
    public ConfigNode PaletteValueNode;
    public ConfigNode UnknownNode;
    public ConfigNode ExtraNode;
    public ConfigNode SelectionNode;

    private RuntimeSettings() : base(cu.b, (ex.GetString(25330).ToLowerInvariant() + ex.GetString(25339)))
    {
        // AstNode must already exist once the base constructor returns. The value copied here
        // comes from before loading, and Create copies it again after the load.
        global::l.ast = AstNode.IntValue;
    }

    public static RuntimeSettings Create(string advancedBlockingSettingsString)
    {
        var settings = new RuntimeSettings();
        // Loading must come before the copy below, or l.ast keeps the pre-load value.
        settings.LoadFromXml(advancedBlockingSettingsString);

        global::l.ast = settings.AstNode.IntValue;

        return settings;
    }

    public cs Mode
    {
        get => (cs) ModeNode.IntValue;
        set => ModeNode.IntValue = (int) value;
    }

    public LabelKind Category
    {
        get => (LabelKind) LayoutNode.IntValue;
        set => LayoutNode.IntValue = (int) value;
    }

    public BlockingSettings BlockingOptions
    {
        // Every read deserializes a new object. Assign it back after editing it.
        get => BlockingSettings.Deserialize(BlockingNode.Text);
        set => BlockingNode.Text = value.Serialize();
    }

    public RdpSettings Primary
    {
        get => (RdpSettings) global::ao.c(typeof(RdpSettings), PrimaryNode.Text);
        set => PrimaryNode.Text = value.a();
    }

    public RdWebSettings Secondary
    {
        get => (RdWebSettings) global::ao.c(typeof(RdWebSettings), SecondaryNode.Text);
        set => SecondaryNode.Text = value.a();
    }

    public MsSqlSettings Tertiary
    {
        get => (MsSqlSettings) global::ao.c(typeof(MsSqlSettings), TertiaryNode.Text);
        set => TertiaryNode.Text = value.a();
    }

    public ay Ordering
    {
        get => (ay) global::ao.c(typeof(ay), OrderingNode.Text);
        set => OrderingNode.Text = value.a();
    }

    public HttpSettings Scope
    {
        get => (HttpSettings) global::ao.c(typeof(HttpSettings), ScopeValueNode.Text);
        set => ScopeValueNode.Text = value.a();
    }

    public SmtpSettings Alignment
    {
        get => (SmtpSettings) global::ao.c(typeof(SmtpSettings), AlignmentValueNode.Text);
        set => AlignmentValueNode.Text = value.a();
    }

    public ImapSettings Render
    {
        get => (ImapSettings) global::ao.c(typeof(ImapSettings), RenderValueNode.Text);
        set => RenderValueNode.Text = value.a();
    }

    public Pop3Settings Layout
    {
        get => (Pop3Settings) global::ao.c(typeof(Pop3Settings), LayoutValueNode.Text);
        set => LayoutValueNode.Text = value.a();
    }

    public bh Behavior
    {
        get => (bh) global::ao.c(typeof(bh), BehaviorValueNode.Text);
        set => BehaviorValueNode.Text = value.a();
    }

    public bi Display
    {
        get => (bi) global::ao.c(typeof(bi), DisplayValueNode.Text);
        set => DisplayValueNode.Text = value.a();
    }

    public be Formatting
    {
        get => (be) global::ao.c(typeof(be), FormatValueNode.Text);
        set => FormatValueNode.Text = value.a();
    }

    public bu Theme
    {
        get => (bu) global::ao.c(typeof(bu), ThemeValueNode.Text);
        set => ThemeValueNode.Text = value.a();
    }

    public SipSettings Palette
    {
        get => (SipSettings) global::ao.c(typeof(SipSettings), PaletteValueNode.Text);
        set => PaletteValueNode.Text = value.a();
    }

    public bv Selection
    {
        get => bv.b(SelectionNode.Text);
        set => SelectionNode.Text = value.a();
    }

    /// <summary>
    /// Reads Selection, lets the callback edit it in place, then writes it back before saving.
    /// Saving first would store the old value.
    /// </summary>
    public void Update(Updater _UpdateLogonAttemptActionGUIPropertiesMethod)
    {
        var originalLogonAttemptAction = Selection;

        _UpdateLogonAttemptActionGUIPropertiesMethod(originalLogonAttemptAction);
        Selection = originalLogonAttemptAction;
        SaveToFile();
    }

    public delegate void Updater(bv logonAttemptAction);
}
