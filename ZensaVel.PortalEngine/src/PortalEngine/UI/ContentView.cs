using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using ZensaVel.PortalEngine.Content.Controls;

namespace ZensaVel.PortalEngine.UI
{
    public enum ViewMode
    {
        Edit,
        New
    }

    public class UserActionEventArgs : EventArgs
    {
        public UserActionEventArgs(string actionName, ContentView contentView)
        {
            ActionName = actionName;
            ContentView = contentView;
        }

        public string ActionName { get; private set; }
        public ContentView ContentView { get; private set; }
    }

    /// <summary>
    /// A generic view of a content: an input for each field of its content type with the
    /// field's validation message, the content's error, and the DefaultButtons whose clicks come
    /// out as UserAction.
    /// </summary>
    public class ContentView : UserControl
    {
        private readonly Dictionary<string, Control> _inputs = new Dictionary<string, Control>();
        private readonly Dictionary<string, Label> _messages = new Dictionary<string, Label>();
        private Label _error;

        public Content.Content Content { get; private set; }
        public ViewMode ViewMode { get; private set; }
        public Exception ContentException { get; set; }

        /// <summary>
        /// False when the last UpdateContent met text that its field's type cannot take.
        /// </summary>
        public bool IsUserInputValid { get; private set; }

        public event EventHandler<UserActionEventArgs> UserAction;

        public static ContentView Create(Content.Content content, System.Web.UI.Page page, ViewMode viewMode)
        {
            return new ContentView
            {
                Content = content,
                ViewMode = viewMode,
                IsUserInputValid = true,
                ID = "ContentView_" + viewMode + "_" + content.ContentHandler.Id
            };
        }

        protected override void OnInit(EventArgs e)
        {
            // Inputs are built during Init, before ASP.NET loads posted data, so submitted values
            // reach the text boxes and check boxes.
            EnsureChildControls();
            base.OnInit(e);
        }

        protected override void CreateChildControls()
        {
            _error = new Label { CssClass = "snContentError", ForeColor = System.Drawing.Color.Red };
            Controls.Add(_error);
            var table = new Table { CssClass = "snContentView" };
            foreach (var field in Content.Fields)
            {
                var value = field.Value;
                Control input;
                if (field.Setting.Type == "Boolean")
                    input = new CheckBox { ID = field.Name, Checked = value is bool && (bool)value };
                else
                    input = new UnindentedTextBox
                    {
                        ID = field.Name,
                        Text = Convert.ToString(value),
                        TextMode = field.Setting.Type == "LongText" ? TextBoxMode.MultiLine : TextBoxMode.SingleLine
                    };
                var message = new Label { ForeColor = System.Drawing.Color.Red };
                _inputs[field.Name] = input;
                _messages[field.Name] = message;

                var row = new TableRow();
                // " *" marks a required field.
                row.Cells.Add(new TableCell { Text = field.Name + (field.Setting.Required ? " *" : string.Empty) });
                var cell = new TableCell();
                cell.Controls.Add(input);
                cell.Controls.Add(message);
                row.Cells.Add(cell);
                table.Rows.Add(row);
            }
            Controls.Add(table);

            var buttons = new DefaultButtons { ID = "DefaultButtons1", ViewMode = ViewMode };
            buttons.Command += (sender, e) =>
            {
                // The DefaultButtons' command name becomes the ActionName. Nothing is raised when
                // no one subscribes.
                if (UserAction != null)
                    UserAction(sender, new UserActionEventArgs(e.CommandName, this));
            };
            Controls.Add(buttons);
        }

        /// <summary>
        /// Mono writes the writer's indentation into a multi-line TextBox's text, and the browser
        /// would post those tabs back as part of the value.
        /// </summary>
        private class UnindentedTextBox : TextBox
        {
            protected override void Render(HtmlTextWriter writer)
            {
                var indent = writer.Indent;
                writer.Indent = 0;
                base.Render(writer);
                // The indentation is restored so the markup rendered after this box keeps its
                // indentation.
                writer.Indent = indent;
            }
        }

        /// <summary>
        /// Copies the inputs into the content's fields.
        /// </summary>
        public void UpdateContent()
        {
            EnsureChildControls();
            // The flag is reset on each call, so it only reflects the current inputs.
            IsUserInputValid = true;
            foreach (var field in Content.Fields)
            {
                var checkBox = _inputs[field.Name] as CheckBox;
                if (checkBox != null)
                {
                    field.Value = checkBox.Checked;
                    continue;
                }
                var text = ((TextBox)_inputs[field.Name]).Text;
                int number;
                // The trimmed text is only checked. " 42 " passes but is stored as " 42 ", and
                // "4x" clears the flag yet is still stored.
                if (field.Setting.Type == "Number" && !int.TryParse(text.Trim(), out number))
                    IsUserInputValid = false;
                field.Value = text;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Messages are set in PreRender so they show validation done by the event handlers
            // earlier in the request.
            foreach (var field in Content.Fields)
                _messages[field.Name].Text = field.ValidationMessage;
            _error.Text = ContentException != null ? ContentException.Message : string.Empty;
            base.OnPreRender(e);
        }
    }
}
