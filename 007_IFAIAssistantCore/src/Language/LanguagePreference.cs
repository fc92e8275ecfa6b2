using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace IF.AI.Assistant.Core.Language
{
    /// <summary>
    /// Resolves user input like "French" or "fr" to canonical CultureInfo metadata.
    /// Intended for future use by <c>/language</c> and any language-aware prompt paths.
    /// </summary>
    public static class LanguagePreference
    {
        /// <summary>
        /// Maximum length of input that will be trimmed, normalized, and compared.
        /// Inputs longer than this are rejected without parsing.
        /// </summary>
        internal const int MaxInputLength = 100;
        /// <summary>
        /// Null means the system neutral-culture list is used.
        /// </summary>
        private static Func<IEnumerable<CultureInfo>> _cultureCatalogOverride;

        /// <summary>
        /// When non-null, <see cref="TryResolve"/> uses this cultures list instead of
        /// <see cref="CultureInfo.GetCultures(CultureTypes)"/>(<see cref="CultureTypes.NeutralCultures"/>).
        /// Setting the override invalidates the catalogue index (see <see cref="ResetCultureCatalogIndexForTests"/>).
        /// </summary>
        internal static Func<IEnumerable<CultureInfo>> CultureCatalogOverride {
            get => _cultureCatalogOverride;
            set {
                // Store the override before resetting so the rebuilt index enumerates the new
                // catalogue rather than the previous one.
                _cultureCatalogOverride = value;
                ResetCultureCatalogIndexForTests();
            }
        }

        /// <summary>
        /// Replaces the live lazy holder with a fresh instance so the next
        /// <see cref="TryResolve"/> call re-enumerates the current catalogue.
        /// Used by <see cref="CultureCatalogOverride"/> and directly in tests.
        /// </summary>
        internal static void ResetCultureCatalogIndexForTests() {
            // PublicationOnly lets concurrent first callers each run BuildCatalogIndex while only
            // one result is published. A thrown exception is not cached, so a failed build is
            // retried on the next resolve.
            _catalogIndex = new Lazy<CultureIndex>(BuildCatalogIndex, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Accept a user input string and resolve it to a canonical language name and ISO 639-1 code.
        /// </summary>
        /// <param name="input">User input such as "French", "fr", "ドイツ語", or "Mandarin".</param>
        /// <param name="canonicalName">Culture English name on success; otherwise empty.</param>
        /// <param name="isoTwoLetter">ISO 639-1 two-letter code on success; otherwise empty.</param>
        /// <returns>True when a matching language was found.</returns>
        public static bool TryResolve(string input, out string canonicalName, out string isoTwoLetter) {
            // Both outputs are set up front so that every early false return leaves them empty,
            // never null.
            canonicalName = string.Empty;
            isoTwoLetter = string.Empty;

            if (string.IsNullOrWhiteSpace(input)) {
                return false;
            }

            // Bound the trimmed input before any other work to cap the cost of Normalize
            // and dictionary probes on adversarial persisted values.
            string trimmed = input.Trim();
            // Length is checked after trimming. A value of 100 characters plus surrounding spaces
            // is accepted, while 101 non-space characters are rejected.
            if (trimmed.Length == 0 || trimmed.Length > MaxInputLength) {
                return false;
            }

            // Input and every key go through the same normalisation, so a decomposed "Franc¸ais"
            // and a precomposed "Français" compare equal.
            string normalizedInput = NormalizeForCompare(trimmed);

            // Aliases are probed before the catalogue so these names stay fixed even when a host's
            // ICU EnglishName differs or lacks the entry.
            if (Aliases.TryGetValue(normalizedInput, out (string name, string iso) alias)) {
                canonicalName = alias.name;
                isoTwoLetter = alias.iso;
                return true;
            }

            CultureIndex index;
            try {
                // Value can be null when BuildCatalogIndex declines to build, for example on an
                // invariant-only or empty catalogue. That case and a caught exception both lead to
                // the fallback table.
                index = _catalogIndex.Value;
            } catch (Exception ex) when (!IsFatal(ex)) {
                // Keep the index build tolerant; fall through to the explicit fallback table on
                // expected runtime failures, but never swallow fatal CLR failures.
                index = null;
            }

            // The dictionary ignores case, so "FRENCH", "french" and "FR" all hit the same entry.
            if (index != null && index.ByKey.TryGetValue(normalizedInput, out CultureInfo match)) {
                // The name comes from the host's culture data, so it may differ between hosts.
                // Only alias and fallback hits return fixed strings.
                canonicalName = match.EnglishName;
                isoTwoLetter = match.TwoLetterISOLanguageName;
                return true;
            }

            return TryResolveFromFallbackTable(normalizedInput, out canonicalName, out isoTwoLetter);
        }

        private static bool TryResolveFromFallbackTable(string normalizedInput, out string canonicalName, out string isoTwoLetter) {
            // The table is scanned linearly, and names are re-normalised on every call. ISO codes
            // are ASCII and are compared directly.
            foreach ((string name, string nativeName, string iso, string iso3) in FallbackLanguages) {
                if (string.Equals(NormalizeForCompare(name), normalizedInput, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(NormalizeForCompare(nativeName), normalizedInput, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(iso, normalizedInput, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(iso3, normalizedInput, StringComparison.OrdinalIgnoreCase)) {
                    canonicalName = name;
                    isoTwoLetter = iso;
                    return true;
                }
            }

            // Out parameters must be assigned on every path. A miss leaves both as empty strings,
            // matching TryResolve's initial values.
            canonicalName = string.Empty;
            isoTwoLetter = string.Empty;
            return false;
        }

        private static Lazy<CultureIndex> _catalogIndex = new Lazy<CultureIndex>(BuildCatalogIndex, LazyThreadSafetyMode.PublicationOnly);

        private static CultureIndex BuildCatalogIndex() {
            IReadOnlyList<CultureInfo> catalog;
            Dictionary<string, CultureInfo> byKey;
            try {
                // A non-null override fully replaces the system list, including when it returns an
                // empty sequence.
                IEnumerable<CultureInfo> cultures = CultureCatalogOverride != null
                    ? CultureCatalogOverride.Invoke()
                    : CultureInfo.GetCultures(CultureTypes.NeutralCultures);
                // Materialise once, because the catalogue is read twice (the invariant check and
                // the ordering), and an override may return a lazy sequence.
                catalog = (cultures as IReadOnlyList<CultureInfo>) ?? new List<CultureInfo>(cultures);
            } catch (NotSupportedException) {
                // CultureInfo.GetCultures can throw NotSupportedException on
                // environments without ICU globalisation support (e.g. some containers).
                return null;
            }

            // Returning null here sends lookups to the fallback table instead of caching an index
            // with no entries.
            if (IsInvariantOnlyOrEmpty(catalog)) {
                // Invariant-only environments should behave like the explicit fallback path,
                // not synthesize English from an empty invariant culture.
                return null;
            }

            // Stable, deterministic key order: culture.Name ordinal. First writer wins for
            // shared EnglishName/NativeName/ISO keys (e.g. nob/nb) so alias + ISO resolution
            // is reproducible across runs and host OS updates.
            IOrderedEnumerable<CultureInfo> ordered = catalog.OrderBy(culture => culture.Name, StringComparer.Ordinal);

            // Keys are already NFC-normalized at insertion (AddKey); compare ordinally (ignoring case)
            // to avoid paying for normalization per dictionary probe.
            byKey = new Dictionary<string, CultureInfo>(StringComparer.OrdinalIgnoreCase);
            // Each culture adds up to four keys: English name, native name, two-letter code and
            // three-letter code. Empty values are skipped by AddKey.
            foreach (CultureInfo culture in ordered) {
                AddKey(byKey, culture.EnglishName, culture);
                AddKey(byKey, culture.NativeName, culture);
                AddKey(byKey, culture.TwoLetterISOLanguageName, culture);
                AddKey(byKey, culture.ThreeLetterISOLanguageName, culture);
            }

            return new CultureIndex(byKey);
        }

        /// <summary>
        /// Exceptions of these types propagate out of TryResolve. All others during the index build
        /// are treated as a missing index.
        /// </summary>
        private static bool IsFatal(Exception ex) =>
            ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException || ex is AccessViolationException;

        private static void AddKey(Dictionary<string, CultureInfo> byKey, string key, CultureInfo culture) {
            // Some cultures may report an empty name or code. An empty key would match nothing,
            // since TryResolve rejects blank input.
            if (string.IsNullOrEmpty(key)) {
                return;
            }
            // Pre-normalize at insertion so the lookup path can use ordinal comparison
            // and skip per-call Normalize on both sides of the probe.
            string normalized = NormalizeForCompare(key);
            // Later cultures never overwrite a key. With ordinal Name ordering, the winner for a
            // shared key is the same on every run over the same catalogue.
            if (!byKey.ContainsKey(normalized)) {
                // First culture writing a given normalized key wins (stable under catalogue ordering).
                byKey[normalized] = culture;
            }
        }

        private static bool IsInvariantOnlyOrEmpty(IReadOnlyList<CultureInfo> catalog) {
            if (catalog.Count == 0) {
                return true;
            }

            // The invariant culture has an empty Name. A catalogue holding only that culture
            // carries no real language names and counts as empty.
            return catalog.Count == 1 && string.IsNullOrEmpty(catalog[0].Name);
        }

        private static string NormalizeForCompare(string value) {
            // Fast path: ASCII-only inputs are trivially NFC-stable, so skip the
            // allocation entirely. Keeps the per-resolve cost near zero for the
            // common case (English-named cultures hitting the catalogue index).
            if (IsAllAscii(value)) {
                // Returning the same instance avoids any allocation. ASCII text is unchanged by
                // FormC.
                return value;
            }
            // FormC composes decomposed accents to precomposed forms (e.g. "cafe" + combining mark -> "café"),
            // improving compatibility with display strings across platforms.
            try {
                return value.Normalize(NormalizationForm.FormC);
            } catch (PlatformNotSupportedException) {
                // If normalisation is unavailable, the raw string is compared. Decomposed and
                // precomposed forms then stop matching each other.
                return value;
            } catch (ArgumentException) {
                // Invalid surrogate sequence; treat as non-normalizable and fall through.
                return value;
            }
        }

        private static bool IsAllAscii(string value) {
            foreach (char c in value) {
                // Any char above 127, including a surrogate half, marks the string as needing
                // normalisation.
                if (c > 127) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The wrapper lets a null Lazy result mean "no catalogue", distinct from a built but empty
        /// dictionary.
        /// </summary>
        private sealed class CultureIndex {
            public CultureIndex(IReadOnlyDictionary<string, CultureInfo> byKey) {
                ByKey = byKey;
            }

            public IReadOnlyDictionary<string, CultureInfo> ByKey { get; }
        }

        /// <summary>
        /// Keys containing "å" are compared without normalisation, since TryResolve probes this
        /// table with the normalised input. ASCII keys like "Norwegian Bokmal" avoid that
        /// dependency.
        /// </summary>
        private static readonly Dictionary<string, (string name, string iso)> Aliases =
            new Dictionary<string, (string name, string iso)>(StringComparer.OrdinalIgnoreCase) {
                // CultureInfo.GetCultures.EnglishName is ICU-localised, so Chinese (Simplified)
                // may differ across hosts; Mandarin is not in the NeutralCultures catalogue.
                ["Chinese (Simplified)"] = ("Chinese (Simplified)", "zh"),
                ["Simplified Chinese"] = ("Chinese (Simplified)", "zh"),
                ["Chinese (Traditional)"] = ("Chinese (Traditional)", "zh"),
                ["Traditional Chinese"] = ("Chinese (Traditional)", "zh"),
                ["Mandarin"] = ("Chinese", "zh"),
                ["Mandarin Chinese"] = ("Chinese", "zh"),
                ["Farsi"] = ("Persian", "fa"),
                ["Norwegian Bokmal"] = ("Norwegian Bokmål", "nb")
            };

        /// <summary>
        /// Explicit English/native/ISO fallback table. Preserves legacy behaviour (e.g. "French" -> "fr",
        /// "Deutsch" -> "de") if culture lookup fails or returns unexpected metadata on a specific host.
        /// </summary>
        private static readonly (string name, string nativeName, string iso, string iso3)[] FallbackLanguages = {
            ("English", "English", "en", "eng"),
            ("Spanish", "Español", "es", "spa"),
            ("French", "Français", "fr", "fra"),
            ("German", "Deutsch", "de", "deu"),
            ("Italian", "Italiano", "it", "ita"),
            ("Portuguese", "Português", "pt", "por"),
            ("Russian", "Русский", "ru", "rus"),
            ("Chinese", "中文", "zh", "zho"),
            ("Japanese", "日本語", "ja", "jpn"),
            ("Korean", "한국어", "ko", "kor"),
            ("Arabic", "العربية", "ar", "ara"),
            ("Hindi", "हिन्दी", "hi", "hin"),
            ("Bengali", "বাংলা", "bn", "ben"),
            ("Bulgarian", "български", "bg", "bul"),
            ("Croatian", "Hrvatski", "hr", "hrv"),
            ("Czech", "Čeština", "cs", "ces"),
            ("Danish", "Dansk", "da", "dan"),
            ("Dutch", "Nederlands", "nl", "nld"),
            ("Finnish", "Suomi", "fi", "fin"),
            ("Greek", "Ελληνικά", "el", "ell"),
            ("Hebrew", "עברית", "he", "heb"),
            ("Hungarian", "Magyar", "hu", "hun"),
            ("Indonesian", "Bahasa Indonesia", "id", "ind"),
            ("Norwegian Bokmål", "Norsk Bokmål", "nb", "nob"),
            ("Polish", "Polski", "pl", "pol"),
            ("Romanian", "Română", "ro", "ron"),
            ("Serbian", "Српски", "sr", "srp"),
            ("Slovak", "Slovenčina", "sk", "slk"),
            ("Slovenian", "Slovenščina", "sl", "slv"),
            ("Swedish", "Svenska", "sv", "swe"),
            ("Thai", "ไทย", "th", "tha"),
            ("Turkish", "Türkçe", "tr", "tur"),
            ("Ukrainian", "Українська", "uk", "ukr"),
            ("Vietnamese", "Tiếng Việt", "vi", "vie"),
            ("Persian", "فارسی", "fa", "fas"),
            ("Urdu", "اردو", "ur", "urd"),
            ("Malay", "Bahasa Melayu", "ms", "msa")
        };
    }
}
