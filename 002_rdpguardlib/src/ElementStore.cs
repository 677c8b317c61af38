using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

/// <summary>
/// ルールを管理するクラス
/// </summary>
static class ElementStore
{
    /// <summary>
    /// 排他制御用オブジェクト
    /// </summary>
    static readonly object syncRoot = new object();

    /// <summary>
    /// ロードされたルール
    /// </summary>
    static SettingsEntry[] loaded = null;

    /// <summary>
    /// ロードされたルールの調整済み XML か
    /// </summary>
    static bool legacy = false;

    /// <summary>
    /// ロードされたルールの元の値を名前で辞書化して管理する
    /// </summary>
    static Dictionary<string, (string, string)> storedValues = null;

    /// <summary>
    /// ロードされたルールのトークンを保持
    /// </summary>
    static string currentToken;

    /// <summary>
    /// ロードされたルールのトークンを取得する
    /// </summary>
    /// <returns>ロードされているルールのトークン</returns>
    public static string CurrentToken
    {
        get
        {
            return currentToken;
        }
        private set
        {
            currentToken = value;
        }
    }

    /// <summary>
    /// XML文字列にシリアライズ
    /// </summary>
    /// <param name="rules">ルールの配列</param>
    /// <returns>XML文字列</returns>
    static string ToXml(SettingsEntry[] rules)
    {
        return StringTable.Get(2947) + string.Join("", rules.Select(x => x.ToReport())) + StringTable.Get(3023);
    }

    /// <summary>
    /// XML文字列からデシリアライズ
    /// </summary>
    /// <param name="xml">XML文字列</param>
    /// <returns>デシリアライズされたルールの配列</returns>
    static SettingsEntry[] ParseElements(string xml, out bool log)
    {
        log = false;
        try
        {
            XmlDocument document = SecureFileOps.ParseXml(xml);
            log = document.DocumentElement.GetAttribute(StringTable.Get(3043)) == StringTable.Get(2089);
            SettingsEntry[] result = document.DocumentElement.ChildNodes.OfType<XmlElement>().Select(x => SettingsEntry.Parse(x.OuterXml)).ToArray();
            if (!log) return result;
            // A flagged document still loads, but every entry comes back disabled, so
            // GetScopedElements returns nothing from it until Reset replaces the rules.
            result.Select((item, index) => new { item, index }).ToList().ForEach(x => x.item.Enabled = false);
            Logger.Warn(StringTable.Get(2134));
            return result;
        }
        catch (Exception e)
        {
            Diagnostics2.Instance.Report(e, null);
            Logger.Warn(StringTable.Get(2285));
            // The error is reported and logged here, then rethrown unchanged, so Load never stores
            // a partial rule set.
            throw;
        }
    }

    /// <summary>
    /// 指定された受入条件を満たすアプリケーションルールを選択して取得する
    /// </summary>
    /// <param name="criteria">受入条件</param>
    /// <returns>受入条件を満たすアプリケーションルール</returns>
    public static SettingsEntry[] GetElements(ProviderKind criteria)
    {
        return GetScopedElements(new[] { criteria });
    }

    /// <summary>
    /// 指定された受入条件をすべて満たすアプリケーションルールを選択して取得する
    /// </summary>
    /// <param name="criteria">受入条件のリスト</param>
    /// <returns>受入条件をすべて満たすアプリケーションルール</returns>
    public static SettingsEntry[] GetScopedElements(ProviderKind[] criteria)
    {
        // While original values are recorded, enabled rules whose source is empty are hidden from
        // callers, because their real source lives only in protected storage.
        lock (syncRoot)
            return (loaded ?? Array.Empty<SettingsEntry>()).Where(x => x.Enabled && criteria.Contains(x.Provider.Kind) && (storedValues == null || !HasEmptySource(x))).ToArray();
    }

    /// <summary>
    /// Only a PatternTask with UsesSource set, a ChecksumTask or a PathTask can count as empty. Any
    /// other target type, or a PatternTask that does not use its source, always returns false.
    /// </summary>
    private static bool HasEmptySource(SettingsEntry entry)
    {
        var target = entry.Target;
        PatternTask pattern;
        ChecksumTask checksum;
        PathTask path;
        return (pattern = target as PatternTask) != null ? pattern.UsesSource ? string.IsNullOrEmpty(pattern.Source) : false : (checksum = target as ChecksumTask) != null ? string.IsNullOrEmpty(checksum.Source) : (path = target as PathTask) != null ? string.IsNullOrEmpty(path.Source) : false;
    }

    /// <summary>
    /// Each key comes from BindingBuilder.BuildElement, so these keys match the ones
    /// ProtectedStore.ReadStoredValues and the snapshot bindings use.
    /// </summary>
    private static IEnumerable<string> GetEmptySourceKeys(SettingsEntry[] rules)
    {
        return rules.Where(x => HasEmptySource(x)).Select(x => BindingBuilder.BuildElement(x).Key);
    }

    /// <summary>
    /// 未初期化の場合は暗黙的に既定の設定値による初期化を行い、
    /// 初期化済みルールコレクションへの参照を取得する
    /// </summary>
    /// <returns>初期化済みルールコレクションへの参照</returns>
    public static SettingsEntry[] GetAll()
    {
        return Load(null);
    }

    /// <summary>
    /// Loading happens once. Later calls return the cached array until Reset replaces it. The lock
    /// is re-entrant, so BuildReport, IsLegacy and the other callers that already hold syncRoot can
    /// call this.
    /// </summary>
    private static SettingsEntry[] Load(ProtectedStore.ErrorDescriber res)
    {
        lock (syncRoot)
        {
            // ルールコレクション未初期化
            if (loaded == null)
            {
                // 設定値からXMLを取得; a new settings folder has no store file yet, so the store starts empty
                string xml = File.Exists(Path.Combine(SecureFileOps.AppDataRoot, StringTable.Get(2444))) ? SecureFileOps.ReadText(StringTable.Get(2444), false) : ToXml(Array.Empty<SettingsEntry>());
                // 取得プロセスに進捗を報告
                if (res != null) res.Stage = 1;
                // XMLをデシリアライズ
                SettingsEntry[] rules = ParseElements(xml, out bool log);
                // Store attributes in the XML mean it already refers to protected storage, so it
                // is not imported a second time.
                bool flagged = ProtectedStore.HasStoreAttributes(xml);
                Dictionary<string, (string, string)> registry = null;

                // Original values are recorded only when rules exist, the XML is unflagged, a
                // store file exists and the root holds no non-blank character data other than
                // plain text.
                if (rules.Length != 0 && !flagged && ProtectedStore.HasStoreFile
                    && !SecureFileOps.ParseXml(xml).DocumentElement.ChildNodes.OfType<XmlCharacterData>().Any(x => (!(x is XmlText) || x is XmlCDataSection) && !string.IsNullOrWhiteSpace(x.Value)))
                {
                    // If any binding already has a rule, recording originals would mix two sources
                    // of truth, so loading stops instead.
                    if (BindingBuilder.BuildFromElements(rules).Any(x => x.Rule != null)) throw new StoreException(ErrorCode.InvalidState);
                    string[] keys = GetEmptySourceKeys(rules).ToArray();
                    if (keys.Length != 0)
                        // 元の値を辞書に登録
                        registry = ProtectedStore.ReadStoredValues(keys);
                }
                else if (rules.Length != 0 || flagged || !string.IsNullOrWhiteSpace(SecureFileOps.ParseXml(xml).DocumentElement.InnerText))
                    ProtectedStore.ImportEntries(StringTable.Get(2444), xml, BindingBuilder.BuildFromElements(rules), res);
                else if (res != null)
                    res.Headline = StringTable.Get(2495);

                // トークンを設定
                if (registry != null)
                    CurrentToken = Guid.NewGuid().ToString(StringTable.Get(2559));
                else if (!ProtectedStore.IsStoreFlagged(xml))
                {
                    // Stage 7 is reported before ComputeToken, which writes the protected store. A
                    // failure there can then be told apart from a failure at stage 1.
                    if (res != null) res.Stage = 7;
                    // The token comes from one of three places. Recorded originals get a fresh
                    // random GUID, unflagged XML is written to the store and returns a token, and
                    // flagged XML reuses the stored name.
                    CurrentToken = ComputeToken(rules, log);
                }
                else
                    CurrentToken = ProtectedStore.GetStoredName(xml);

                // 初期化を終えたルールを保持
                loaded = rules;
                // 調整済みXMLだったか保持
                legacy = log;
                // 読み込まれた値を記録
                storedValues = registry;
            }
            return loaded;
        }
    }

    /// <summary>
    /// セッションで読み込まれたルールの状態を報告する
    /// </summary>
    /// <returns>現在のルールの状態を表す文字列</returns>
    public static string BuildReport()
    {
        lock (syncRoot)
        {
            ProtectedStore.ErrorDescriber status = new ProtectedStore.ErrorDescriber();

            try
            {
                // ルールをロード
                SettingsEntry[] result = Load(status);
                // Whether original values are recorded decides which wording the report uses and
                // whether the empty-source count is appended.
                string reg = storedValues != null ? StringTable.Get(63140) : StringTable.Get(63169);
                // ダンプ作る
                return new StringBuilder(StringTable.Get(63176)).Append(reg).Append(StringTable.Get(63219)).Append(string.Format(StringTable.Get(63444), result.Length)).Append(string.Format(StringTable.Get(63429), result.Count(x => x.Enabled))).Append(StringTable.Get(63486)).Append(legacy ? StringTable.Get(61792) : StringTable.Get(61720)).Append(StringTable.Get(63219)).Append(storedValues != null ? StringTable.Get(65093) + string.Format(StringTable.Get(65196), result.Count(HasEmptySource)) : string.Empty).ToString();
            }
            catch (Exception e)
            {
                // On failure the report still describes the error together with the stage,
                // headline and description that Load reached through status.
                return StringTable.Get(65225) + status.Describe(e) + StringTable.Get(65316) + status.Headline + StringTable.Get(65375) + status.Description + StringTable.Get(63219);
            }
        }
    }

    /// <summary>
    /// ロードされたルールの調整状態の読み出し専用プロパティ
    /// </summary>
    /// <returns>調整済みルールだったならば真、未調整ルールならば偽</returns>
    public static bool IsLegacy
    {
        get
        {
            lock (syncRoot)
            {
                // Forces the lazy load, so the flag reflects the stored settings rather than the
                // default false.
                _ = GetAll();
                return legacy;
            }
        }
    }

    /// <summary>
    /// ロードされたルールの元の値が記録されているかの
    /// 読み出し専用プロパティ
    /// </summary>
    /// <returns>元の値が記録されていれば真</returns>
    public static bool HasVersionTable
    {
        get
        {
            lock (syncRoot)
            {
                _ = GetAll();
                return storedValues != null;
            }
        }
    }

    /// <summary>
    /// 内部ルールコレクションを置き換える
    /// </summary>
    /// <param name="rules">ルールコレクションへの新しい参照</param>
    public static void Reset(SettingsEntry[] rules)
    {
        lock (syncRoot)
        {
            // トークンを上書き
            CurrentToken = ComputeToken(rules, false, storedValues != null);
            loaded = rules;
            // 調整済みルール ではなかった
            legacy = false;
            // 読み込まれた値の記録を廃止
            storedValues = null;
        }
    }

    private static string ComputeToken(SettingsEntry[] rules, bool compact, bool hasRegistry = false)
    {
        // The rules are round-tripped through XML, so the store works on its own copy and never on
        // the caller's objects.
        SettingsEntry[] copy = ElementSnapshot.FromXml(ToXml(rules)).Elements;
        // When compact is true, one fragment of the serialized XML is swapped for another before
        // saving. Otherwise the text is written unchanged.
        return ProtectedStore.SaveProtectedStore(StringTable.Get(65421), () => ToXml(copy).Replace(StringTable.Get(64477), compact ? StringTable.Get(64473) : StringTable.Get(64477)), BindingBuilder.BuildFromElements(copy), hasRegistry);
    }

    /// <summary>
    /// 現在のルールのスナップショットを作成
    /// </summary>
    /// <returns>現在のルールを表すスナップショット</returns>
    public static string CreateSnapshot()
    {
        lock (syncRoot)
        {
            SettingsEntry[] rules = ElementSnapshot.FromXml(ToXml(GetAll())).Elements;
            SettingBinding[] config = BindingBuilder.BuildFromElements(rules);
            if (storedValues == null)
                BindingBuilder.ApplyAll(config, CurrentToken, null);
            else
            {
                HashSet<string> known = new HashSet<string>(GetEmptySourceKeys(rules), StringComparer.Ordinal);
                // Each binding is marked 0 when its key has no empty source, 1 when it is empty
                // but has no recorded original, and 2 when an original is recorded.
                BindingBuilder.ApplyAll(config, CurrentToken, x => !known.Contains(x.Key) ? 0 : !storedValues.ContainsKey(x.Key) ? 1 : 2);
            }
            // ダンプ作る
            return new ElementSnapshot(rules) { Token = CurrentToken }.ToXml();
        }
    }

    /// <summary>
    /// 指定したスナップショットでルールを置き換える
    /// </summary>
    /// <param name="snapshot">スナップショット</param>
    public static void Restore(ElementSnapshot snapshot)
    {
        lock (syncRoot)
        {
            // 読み込まれたルールを取得
            SettingsEntry[] exist = GetAll();
            // トークンが一致しない
            if (snapshot.Token != CurrentToken) throw new StoreException(ErrorCode.StaleSnapshot);
            // Merge runs before Reset because it depends on storedValues, and Reset clears them.
            Merge(snapshot.Elements, exist);
            Reset(snapshot.Elements);
        }
    }

    /// <summary>
    /// 指定したルールを現在のルールに反映
    /// </summary>
    /// <param name="incoming">新しいルール</param>
    /// <param name="current">現在動作中のルール</param>
    private static void Merge(SettingsEntry[] incoming, SettingsEntry[] current)
    {
        SettingBinding[] bindings = BindingBuilder.BuildFromElements(incoming);
        if (storedValues != null)
        {
            HashSet<string> allowed = new HashSet<string>(GetEmptySourceKeys(current), StringComparer.Ordinal);
            // While originals are recorded, an incoming state-0 rule must not touch a key whose
            // current source is empty.
            if (bindings.Any(x => x.Rule != null && x.Rule.State == 0 && allowed.Contains(x.Key))) throw new StoreException(ErrorCode.Rejected, StringTable.Get(64541));
        }
        SettingBinding[] ready = bindings.Where(x => x.Rule != null && x.Rule.State == 3).ToArray();
        if (ready.Length != 0)
        {
            // State-3 bindings ask for their recorded originals back. The bindings are rebuilt
            // afterward because ApplyStoredValues changes the entries.
            ApplyStoredValues(incoming, current, ready);
            bindings = BindingBuilder.BuildFromElements(incoming);
        }
        BindingBuilder.MergeBindings(bindings, BindingBuilder.BuildFromElements(current), CurrentToken);

        // This check runs after merging, so no enabled rule with an empty source survives while
        // originals are recorded.
        if (storedValues != null && incoming.Any(x => x.Enabled && HasEmptySource(x))) throw new StoreException(ErrorCode.Rejected, StringTable.Get(64625));
    }

    /// <summary>
    /// 記録されている元の値をルールに戻す
    /// </summary>
    private static void ApplyStoredValues(SettingsEntry[] incoming, SettingsEntry[] current, SettingBinding[] bindings)
    {
        if (storedValues == null) throw new StoreException(ErrorCode.InvalidState);
        // A state-3 binding must carry no argument and must name the current token. Otherwise it
        // came from another session.
        if (bindings.Any(x => !string.IsNullOrEmpty(x.Argument))) throw new StoreException(ErrorCode.UnexpectedArgument);
        if (bindings.Any(x => x.Rule.Name != CurrentToken)) throw new StoreException(ErrorCode.ForeignToken);
        // 既存ルール
        var existRules = current.ToDictionary(x => x.Description, StringComparer.Ordinal);
        // 現在保存されている値
        var existValues = ProtectedStore.ReadStoredValues(bindings.Select(x => x.Key));

        for (int i = 0; i < incoming.Length; i++)
        {
            SettingsEntry entry = incoming[i];
            SettingBinding binding = BindingBuilder.BuildElement(entry);
            if (binding == null || binding.Rule?.State != 3) continue;
            // The value is restored only when the recorded original still matches what is saved
            // now. Any drift, or a missing entry, aborts the whole restore.
            if (!(existRules.TryGetValue(entry.Description, out SettingsEntry exist)
                && storedValues.TryGetValue(binding.Key, out (string, string) stored)
                && existValues.TryGetValue(binding.Key, out (string, string) value)
                && value.Item1 == stored.Item1 && value.Item2 == stored.Item2))
                throw new StoreException(ErrorCode.MissingEntry);
            if (!IsSameTarget(exist, entry)) throw new StoreException(ErrorCode.Rejected, StringTable.Get(64712));
            // The value read now from storage is applied, and it equals the recorded original
            // because of the check above.
            binding.Apply(value.Item2, ValueRule.FromText(value.Item2));
        }
    }

    private static bool IsSameTarget(SettingsEntry a, SettingsEntry b)
    {
        var sample = a.Target;
        var next = b.Target;
        // Pattern targets must agree on pattern, mode and source use, and checksum targets on
        // checksum value. Any two PathTask targets always match, and mixed types never do.
        return sample is PatternTask s ? next is PatternTask n ? s.Pattern == n.Pattern && s.Mode == n.Mode && s.UsesSource == n.UsesSource : false : (sample is ChecksumTask s1 && next is ChecksumTask n1) ? (s1.Checksum?.Value == n1.Checksum?.Value) : (sample is PathTask && next is PathTask) ? true : false;
    }

    /// <summary>
    /// 指定したルールを削除する
    /// </summary>
    /// <param name="a">削除するルール</param>
    public static void Remove(SettingsEntry a)
    {
        lock (syncRoot)
        {
            var cfg = GetAll();
            var merged = BindingBuilder.BuildFromElements(new[] { a });
            // A rule that is waiting for its original value cannot be removed.
            if (merged.Any(x => x.Rule != null && x.Rule.State == 3)) throw new StoreException(ErrorCode.InvalidState);
            if (storedValues != null)
                if (cfg.Any(x => x.Description == a.Description && HasEmptySource(x))) throw new StoreException(ErrorCode.Rejected, StringTable.Get(64310));
            // 実施する
            BindingBuilder.MergeBindings(merged, BindingBuilder.BuildFromElements(cfg), CurrentToken);
        }
    }
}
