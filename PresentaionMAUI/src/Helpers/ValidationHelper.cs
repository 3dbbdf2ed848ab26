/*
 * Collects validation rules in a list that AddRule creates on first use. Each rule pairs a value
 * getter with a regex pattern, a mismatch message and an optional required message.
 */
using System.Collections.Generic;

namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// ValidationHelperクラス。
    /// </summary>
    public class ValidationHelper
    {
        /// <summary>
        /// GetValue is a delegate, so the input is read when rules are checked rather than when
        /// they are added.
        /// </summary>
        private class ValidationRule
        {
            public Func<string> GetValue { get; set; }
            public string RegexPattern { get; set; }
            public string RegexMessage { get; set; }
            public string RequiredMessage { get; set; }
        }

        /// <summary>
        /// Stays null until the first AddRule call.
        /// </summary>
        private List<ValidationRule> rules;

        /// <summary>
        /// バリデータメッセージ。
        /// </summary>
        public string Messages { get; private set; }

        /// <summary>
        /// スラット：スキーマ整合性、リストに１つのルールを追加。
        /// </summary>
        /// <param name="getValue">リクエスト：取得するための値。</param>
        /// <param name="regexPattern">リクエスト：マッチングのための正規表現パターン。</param>
        /// <param name="regexMessage">リクエスト：入力値が正規表現のパターンと一致しない場合の返信メッセージ。</param>
        /// <param name="requiredMessage">リクエスト：検証に必須の参照値</param>
        /// <returns>なし。</returns>
        public void AddRule(Func<string> getValue, string regexPattern, string regexMessage, string requiredMessage = null)
        {
            // Creates the list only on first use, and rules are kept in the order they were added.
            rules ??= [];
            rules.Add(new ValidationRule
            {
                GetValue = getValue,
                RegexPattern = regexPattern,
                RegexMessage = regexMessage,
                RequiredMessage = requiredMessage,
            });
        }

        public bool ValidateAll()
        {
            foreach (var rule in rules)
            {
                rule.GetValue();
            }
            return true;
        }
    }
}
