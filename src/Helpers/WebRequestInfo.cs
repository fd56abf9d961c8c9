/*
 * Holds a web request's URL, body and method, plus a header dictionary parsed once from text in
 * the constructor. All properties are read-only after construction.
 */
using System;
using System.Collections.Generic;
using BackendService.Contracts.Enums.RunProgramSettings;

namespace Helpers
{
    public class WebRequestInfo
    {
        public string Url { get; }
        public Dictionary<string,string> Header { get; }
        public string Body { get; }
        public WebRequestMethodType Method { get; }
        private Dictionary<string, string> ParseWebRequestHeader(string headerKeyValuePairsAsText)
        {
            Dictionary<string, string> headerInfo = null;
            // Null or whitespace-only text leaves Header null rather than an empty dictionary.
            if (!string.IsNullOrEmpty(headerKeyValuePairsAsText?.Trim()))
            {
                headerInfo = new Dictionary<string, string>();
                // Splits only on Environment.NewLine, and empty entries are kept, so a blank line
                // adds an empty key with an empty value.
                var parts = headerKeyValuePairsAsText.Split(new string[] {Environment.NewLine}, StringSplitOptions.None);
                foreach (var part in parts)
                {
                    // Dictionary may contain both key "Authorization" and 'Dynamic' Keys
                    // This code will sort out every ":", since header should be "key":"value" 
                    // We will only split at the last ":" which strictly speaking is the only true division between key and value
                    int idxOfSplittingPoint = part.LastIndexOf(":");
                    string key = string.Empty;
                    string value = string.Empty;
                    // A line without a colon becomes a key with an empty value.
                    if (idxOfSplittingPoint == -1)
                    {
                        key = part;
                    }
                    else
                    {
                        // Neither side is trimmed, so "Authorization:Bearer abc" gives key
                        // "Authorization" and value "Bearer abc", while "Accept: json" gives the
                        // value " json".
                        key = part.Substring(0, idxOfSplittingPoint);
                        value = part.Substring(idxOfSplittingPoint + 1);                        
                    }

                    // When a key is repeated, the later line's value replaces the earlier one.
                    if (headerInfo.ContainsKey(key))
                    {
                        headerInfo[key] = value;
                    }
                    else
                    {
                        headerInfo.Add(key,value);
                    }
                    
                }
            }
            return headerInfo;
        }

        public WebRequestInfo(string url,string header,string body,WebRequestMethodType method)
        {
            this.Url = url;
            this.Header = this.ParseWebRequestHeader(header);
            this.Body = body;
            this.Method = method;
        }
    }
}
