/*
 * Holds search and sort settings plus a FilterQuery that arrives as base64 text of key=value pairs
 * joined by '&'. The first call to either getter decodes FilterQuery into a cached list of pairs.
 * Later changes to FilterQuery do not show in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinoVex.Forensic.Common
{
    public class FilterParams
    {
        #region CLASS_PROPERTYS

        public string SearchText { get; set; } = "";
        public string SortBy { get; set; } = "";
        public bool Descending { get; set; }

        public string FilterQuery { get; set; }

        #endregion CLASS_PROPERTYS

        #region FILTER_QUERY_LOGIC


        private List<KeyValuePair<string, string>> _additionalFilters;

        public string GetValueFromFilterQuery(string Key)
        {
            if (_additionalFilters == null) DecodeFilterQuery();

            // Keys match by substring, so "Id" can return the value of "CustodianId"; the first
            // pair in query order wins, and no match gives an empty string.
            var result = _additionalFilters.FirstOrDefault(x => x.Key.Contains(Key));
            if (!result.Equals(default(KeyValuePair<string, string>)))
                return result.Value;
            else
                return string.Empty;
        }

        public List<KeyValuePair<string, string>> GetFiltersFromFitlerQuery()
        {
            if (_additionalFilters == null) DecodeFilterQuery();

            return _additionalFilters;
        }

        void DecodeFilterQuery()
        {
            var _additionalFilters = new List<KeyValuePair<string, string>>();
            string[] filters = null;
            if (String.IsNullOrEmpty(FilterQuery))
            {
                this._additionalFilters = _additionalFilters;
                return;
            }

            // Turns URL-safe characters back into standard base64 and pads with '=' to a multiple
            // of four, so a length of 6 becomes 8. This overwrites FilterQuery, and invalid text
            // makes Convert throw FormatException.
            FilterQuery = FilterQuery.Replace(' ', '+').Replace('-', '+').Replace('_', '/').PadRight(4 * ((FilterQuery.Length + 3) / 4), '=');
            String str = Encoding.UTF8.GetString(Convert.FromBase64String(FilterQuery));

            if (!string.IsNullOrEmpty(str))
            {
                // Each value runs lazily to the end or to the next "&key=", so "a=1&b=x&y" yields
                // "a=1" and "b=x&y"; splitting at the first '=' keeps any '=' inside a value.
                MatchCollection matches = Regex.Matches(str, @"(?<Key>\w+)=(?<Value>.*?(?=$|&\w+=))");

                filters = matches.Cast<Match>().Select(m => m.Value).ToArray();
            }

            if (filters != null && filters.Length != 0)
            {
                foreach (var filter in filters)
                {
                    var _filter = filter.Split(new char[] { '=' }, 2);
                    _additionalFilters.Add(new KeyValuePair<string, string>(_filter[0].Trim(), _filter[1]));
                }
            }
            this._additionalFilters = _additionalFilters;
        }

        #endregion FILTER_QUERY_LOGIC

    }
}
