using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// A file upload box: a file input and an Upload button. SN.Upload posts each chosen file
    /// (form field "Filedata") with the Post_params as multipart form data to UploadUrl, one
    /// request per file, without a form of its own. FlashUrl, File_queue_limit and
    /// File_types_description are settings of the former Flash uploader and have no effect.
    /// </summary>
    public class Upload : Control
    {
        private readonly Dictionary<string, string> _postParams = new Dictionary<string, string>();

        public string FlashUrl { get; set; }
        public string UploadUrl { get; set; }

        /// <summary>
        /// True starts the upload as soon as files are chosen.
        /// </summary>
        public bool Begin_upload_on_queue { get; set; }

        public int File_queue_limit { get; set; }

        /// <summary>
        /// The largest file in KB; larger files are not sent. Empty or "0" means no limit.
        /// </summary>
        public string File_size_limit { get; set; }

        /// <summary>
        /// Accepted file patterns, e.g. "*.jpg;*.png"; "*.*" accepts all.
        /// </summary>
        public string File_types { get; set; }

        public string File_types_description { get; set; }

        /// <summary>
        /// 1 allows one file at a time, any other value several.
        /// </summary>
        public int File_upload_limit { get; set; }

        /// <summary>
        /// Form fields posted with every file.
        /// </summary>
        public Dictionary<string, string> Post_params
        {
            get { return _postParams; }
        }

        /// <summary>
        /// Client id of the element holding the upload box.
        /// </summary>
        public string GetContainerId
        {
            get { return ClientID + "_container"; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string start = "SN.Upload.start('" + GetContainerId + "');";
            var json = new StringBuilder();
            foreach (KeyValuePair<string, string> param in _postParams)
                json.Append(json.Length == 0 ? "{" : ",").Append(HttpUtility.JavaScriptStringEncode(param.Key, true))
                    .Append(":").Append(HttpUtility.JavaScriptStringEncode(param.Value, true));
            json.Append(json.Length == 0 ? "{}" : "}");

            writer.AddAttribute(HtmlTextWriterAttribute.Id, GetContainerId);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "snUpload");
            writer.AddAttribute("data-url", UploadUrl);
            writer.AddAttribute("data-params", json.ToString());
            writer.AddAttribute("data-sizelimit", File_size_limit);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            if (File_upload_limit != 1)
                writer.AddAttribute("multiple", "multiple");
            if (!string.IsNullOrEmpty(File_types) && File_types != "*.*")
                writer.AddAttribute("accept", File_types.Replace("*", string.Empty).Replace(';', ','));
            if (Begin_upload_on_queue)
                writer.AddAttribute("onchange", start);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, "Upload");
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, start);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "snUploadStatus");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
