/*
 * Settings store made of a fixed set of ConfigNode fields, with typed properties that convert node
 * text into objects. Create runs the private constructor, loads the given string through
 * LoadFromXml, and copies AstNode into l.ast. Integer-backed properties cast to enums,
 * BlockingOptions goes through BlockingSettings serialization, and most others pass through ao.c
 * on read and a() on write. Update reads Selection, lets a callback modify it, writes it back and
 * saves.
 */
#region Using Directives

using System;
using System.Xml;

#endregion

public sealed class RuntimeSettings : SettingsStore
{
    /// <summary>
    /// nameof ties each node's Name to its field name, so renaming a field also renames its node.
    /// </summary>
    public ConfigNode RootNode = new ConfigNode(nameof(RootNode), (string) null);
    /// <summary>
    /// ModeNode, LayoutNode and AstNode default to "0", so their IntValue works before anything is
    /// loaded. The nodes with null defaults would make IntValue throw unless a value has been
    /// assigned.
    /// </summary>
    public ConfigNode ModeNode = new ConfigNode(nameof(ModeNode), 0);
    public ConfigNode CategoryNode = new ConfigNode(nameof(CategoryNode), (string) null);
    public ConfigNode DisplayNode = new ConfigNode(nameof(DisplayNode), (string) null);
    public ConfigNode OrderNode = new ConfigNode(nameof(OrderNode), (string) null);
    public ConfigNode ScopeNode = new ConfigNode(nameof(ScopeNode), (string) null);
    public ConfigNode AlignmentNode = new ConfigNode(nameof(AlignmentNode), (string) null);
    public ConfigNode RenderNode = new ConfigNode(nameof(RenderNode), (string) null);
    public ConfigNode KindNode = new ConfigNode(nameof(KindNode), (string) null);
    public ConfigNode LayoutNode = new ConfigNode(nameof(LayoutNode), 0);
    public ConfigNode BehaviorNode = new ConfigNode(nameof(BehaviorNode), (string) null);
    public ConfigNode ThemeNode = new ConfigNode(nameof(ThemeNode), (string) null);
    public ConfigNode AstNode = new ConfigNode(nameof(AstNode), 0);
    public ConfigNode PaletteNode = new ConfigNode(nameof(PaletteNode), (string) null);
    public ConfigNode BlockingNode = new ConfigNode(nameof(BlockingNode), (string) null);
    public ConfigNode PrimaryNode = new ConfigNode(nameof(PrimaryNode), (string) null);
    public ConfigNode SecondaryNode = new ConfigNode(nameof(SecondaryNode), (string) null);
    public ConfigNode TertiaryNode = new ConfigNode(nameof(TertiaryNode), (string) null);
    public ConfigNode OrderingNode = new ConfigNode(nameof(OrderingNode), (string) null);
    public ConfigNode ScopeValueNode = new ConfigNode(nameof(ScopeValueNode), (string) null);
    public ConfigNode AlignmentValueNode = new ConfigNode(nameof(AlignmentValueNode), (string) null);
    public ConfigNode RenderValueNode = new ConfigNode(nameof(RenderValueNode), (string) null);
    public ConfigNode LayoutValueNode = new ConfigNode(nameof(LayoutValueNode), (string) null);
    public ConfigNode BehaviorValueNode = new ConfigNode(nameof(BehaviorValueNode), (string) null);
    public ConfigNode DisplayValueNode = new ConfigNode(nameof(DisplayValueNode), (string) null);
    public ConfigNode FormatValueNode = new ConfigNode(nameof(FormatValueNode), (string) null);
    public ConfigNode ThemeValueNode = new ConfigNode(nameof(ThemeValueNode), (string) null);
    public ConfigNode PaletteValueNode = new ConfigNode(nameof(PaletteValueNode), (string) null);
    public ConfigNode UnknownNode = new ConfigNode(nameof(UnknownNode), (string) null);
    public ConfigNode ExtraNode = new ConfigNode(nameof(ExtraNode), (string) null);
    public ConfigNode SelectionNode = new ConfigNode(nameof(SelectionNode), (string) null);

    /// <summary>
    /// The base receives cu.b and a name built by lowercasing one looked-up string and appending
    /// another.
    /// </summary>
    private RuntimeSettings() : base(cu.b, (ex.GetString(25330).ToLowerInvariant() + ex.GetString(25339)))
    {
        // At this point AstNode holds only its default, so l.ast becomes 0.
        global::l.ast = AstNode.IntValue;
    }

    public static RuntimeSettings Create(string advancedBlockingSettingsString)
    {
        var settings = new RuntimeSettings();
        // The string is handed to LoadFromXml from the base store.
        settings.LoadFromXml(advancedBlockingSettingsString);

        // Refreshes l.ast from the loaded value, replacing the default set in the constructor.
        global::l.ast = settings.AstNode.IntValue;

        return settings;
    }

    public cs Mode
    {
        // The enum cast does no range check, so any stored integer becomes a cs value.
        get => (cs) ModeNode.IntValue;
        set => ModeNode.IntValue = (int) value;
    }

    public LabelKind Category
    {
        // Stored as an integer in LayoutNode, whose default of 0 is what Category reads before any
        // load.
        get => (LabelKind) LayoutNode.IntValue;
        set => LayoutNode.IntValue = (int) value;
    }

    public BlockingSettings BlockingOptions
    {
        // Each read deserializes a new object from the node text, so edits to it persist only when
        // assigned back. Empty text yields defaults. Assigning null throws on the Serialize call.
        get => BlockingSettings.Deserialize(BlockingNode.Text);
        set => BlockingNode.Text = value.Serialize();
    }

    public RdpSettings Primary
    {
        // Reads pass the target type and the stored text to ao.c and cast the result; writes store
        // value.a(). The properties below that use ao.c follow the same pattern with their own
        // node.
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
        // Unlike its neighbours, Selection is read through bv.b rather than ao.c.
        get => bv.b(SelectionNode.Text);
        set => SelectionNode.Text = value.a();
    }

    public void Update(Updater _UpdateLogonAttemptActionGUIPropertiesMethod)
    {
        // Read-modify-write: the callback changes the object it is given, and the assignment back
        // writes it into SelectionNode's text. Only then does SaveToFile persist it, and setting
        // the text also raises that node's Changed event.
        var originalLogonAttemptAction = Selection;

        _UpdateLogonAttemptActionGUIPropertiesMethod(originalLogonAttemptAction);
        Selection = originalLogonAttemptAction;
        SaveToFile();
    }

    public delegate void Updater(bv logonAttemptAction);
}
