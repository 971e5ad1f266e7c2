/*
 * Maps each locale to an asset bundle name, loads that bundle's text files into one shared
 * id-to-string table, and answers every lookup from that table. LoadLocale parses the General text
 * and then the Kitties text, so for a repeated id the Kitties entry wins. The table is never
 * cleared, so ids that a newly loaded locale lacks keep their older strings. The format overloads
 * build the id first and then look it up.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ValnoDor {
	/// <summary>
	/// Manages localization in runtime.
	/// </summary>
	public static class Localization {

		public enum Locale : int {
			English = 0,
			French = 1,
			German = 2
		}

		static Dictionary<string, string> idToStrings = new Dictionary<string, string>();

		public static Localization.Locale CurrentLocale { get; private set; }

		public static string AssetBundleFromLocale() {
			return AssetBundleFromLocale(Localization.CurrentLocale);
		}

		public static string AssetBundleFromLocale(Localization.Locale locale) {
			
			switch (locale) {
				case Locale.English:
					return "locale-en";
				case Locale.French:
					return "locale-fr";
				case Locale.German:
					return "locale-de";
				// Any value outside the three named locales falls back to the English bundle.
				default:
					return "locale-en";
			}
		}

		public static void LoadLocale(Localization.Locale locale, Action onComplete) {
			
			GameState.AssetManager.GetBundle(AssetBundleFromLocale(locale), (AssetBundle bundle) => {

				// CurrentLocale changes only once the bundle has arrived, not when loading starts.
				CurrentLocale = locale;

				ParseText(bundle.LoadAsset<TextAsset>("General").text);
				ParseText(bundle.LoadAsset<TextAsset>("Kitties").text);

				GameState.AssetManager.UnloadBundle(bundle);

				if (onComplete != null) {
					onComplete();
				}
			});
		}

		public static void ParseText(string txt) {
			using (var reader = new StringReader(txt)) {
				while (true) {
					string line = reader.ReadLine();

					// Parsing stops at the first empty line or at the end of the text, so anything
					// after a blank line is ignored.
					if (String.IsNullOrEmpty(line)) {
						break;
					}

					int firstSpace = line.IndexOf(' ');

					var id = line.Substring(0, firstSpace);
					var str = line.Substring(firstSpace + 1);

					// Each line is an id, one space, then the text; a written backslash-n becomes
					// a real line break.
					idToStrings[id] = str.Replace("\\n", "\n");
				}
			}
		}

		public static string GetTextFromToken(string token, object arg0) {
			return GetTextFromToken(string.Format(token, arg0));
		}

		public static string GetTextFromToken(string token, object arg0, object arg1) {
			return GetTextFromToken(string.Format(token, arg0, arg1));
		}

		public static string GetEnglishFromToken(string token) {

			string str;
			if (idToStrings.TryGetValue(token, out str)) {
				return str;
			}
			
			return string.Format("Unknown token [{0}]", token);
		}

		public static string GetTextFromToken(string token) {

			string str;
			if (idToStrings.TryGetValue(token, out str)) {
				return str;
			}
			
			return string.Format("Unknown token [{0}]", token);
		}

	}
}
