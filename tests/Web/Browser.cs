using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// What a browser does with the pages: keeps the cookies and the form's fields, posts back
    /// (also asynchronously, as the page's script does) and takes the updated panels and hidden
    /// fields of an async answer.
    /// </summary>
    public class Browser
    {
        private static readonly Regex Input = new Regex("<input([^>]*)>", RegexOptions.IgnoreCase);
        private static readonly Regex TextArea = new Regex("<textarea[^>]*name=\"([^\"]*)\"[^>]*>\n?([^<]*)</textarea>", RegexOptions.IgnoreCase);
        private readonly HttpClient _client;
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        public string Url { get; private set; }
        public string Html { get; private set; }
        public HttpStatusCode Status { get; private set; }
        public string ScriptManager = "ScriptManager1";
        public string Location { get; private set; }
        private string[] _postBackControlIDs = new string[0];

        public Browser(string user)
        {
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
            if (user != null)
                Get("/signin.ashx?user=" + user);
        }

        public string Get(string path)
        {
            Url = path;
            return Read(_client.GetAsync(Server.BaseUrl + path).Result, false);
        }

        /// <summary>
        /// A postback: from a control with an event argument, or from a submit button (name, value).
        /// Async postbacks name the update panel and the source as the page's script does; it
        /// posts in full from the controls the last async answer names as postBackControlIDs.
        /// </summary>
        public string PostBack(string target, string argument, string panel = null, string button = null, string buttonValue = null)
        {
            if (Array.IndexOf(_postBackControlIDs, button ?? target) >= 0)
                panel = null;
            var form = new Dictionary<string, string>(Fields);
            form["__EVENTTARGET"] = button == null ? target : string.Empty;
            form["__EVENTARGUMENT"] = argument ?? string.Empty;
            if (button != null)
                form[button] = buttonValue;
            var request = new HttpRequestMessage(HttpMethod.Post, Server.BaseUrl + Url) { Content = new FormUrlEncodedContent(form) };
            if (panel != null)
            {
                form[ScriptManager] = panel + "|" + (button ?? target);
                form["__ASYNCPOST"] = "true";
                request.Content = new FormUrlEncodedContent(form);
                request.Headers.Add("X-MicrosoftAjax", "Delta=true");
            }
            return Read(_client.SendAsync(request).Result, panel != null);
        }

        private string Read(HttpResponseMessage response, bool delta)
        {
            Status = response.StatusCode;
            Location = response.Headers.Location != null ? response.Headers.Location.ToString() : null;
            Html = response.Content.ReadAsStringAsync().Result;
            if (delta)
                ReadDelta(Html);
            else
                ReadInputs(Html);
            return Html;
        }

        private void ReadInputs(string html)
        {
            foreach (Match match in Input.Matches(html))
            {
                var attributes = match.Groups[1].Value;
                var type = Attribute(attributes, "type") ?? "text";
                var name = Attribute(attributes, "name");
                if (name != null && (type == "hidden" || type == "text"))
                    Fields[name] = HttpUtility.HtmlDecode(Attribute(attributes, "value") ?? string.Empty);
            }
            // A browser drops the newline that opens a textarea's text.
            foreach (Match match in TextArea.Matches(html))
                Fields[match.Groups[1].Value] = HttpUtility.HtmlDecode(match.Groups[2].Value);
        }

        private static string Attribute(string attributes, string name)
        {
            var match = Regex.Match(attributes, "\\b" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// The delta is a run of "length|type|id|content|" records.
        /// </summary>
        private void ReadDelta(string delta)
        {
            var position = 0;
            while (position < delta.Length)
            {
                var bar = delta.IndexOf('|', position);
                if (bar < 0)
                    break;
                var length = int.Parse(delta.Substring(position, bar - position));
                var typeEnd = delta.IndexOf('|', bar + 1);
                var idEnd = delta.IndexOf('|', typeEnd + 1);
                var type = delta.Substring(bar + 1, typeEnd - bar - 1);
                var id = delta.Substring(typeEnd + 1, idEnd - typeEnd - 1);
                var content = delta.Substring(idEnd + 1, length);
                if (type == "hiddenField")
                    Fields[id] = content;
                else if (type == "updatePanel")
                    ReadInputs(content);
                else if (type == "postBackControlIDs")
                    _postBackControlIDs = content.Split(',');
                position = idEnd + 1 + length + 1;
            }
        }

        /// <summary>
        /// The part of an async answer that updates the panel.
        /// </summary>
        public string Panel(string id)
        {
            var match = Regex.Match(Html, "\\d+\\|updatePanel\\|" + id + "\\|");
            if (!match.Success)
                return null;
            var length = int.Parse(match.Value.Substring(0, match.Value.IndexOf('|')));
            return Html.Substring(match.Index + match.Length, length);
        }
    }
}
