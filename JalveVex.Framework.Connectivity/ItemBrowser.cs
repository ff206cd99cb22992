/*
 * Lets a property grid edit an ItemInfo through a small modal dialog with one text box for the
 * item ID and OK and Cancel buttons. EditValue fills the box with the current ID and shows the
 * dialog through the grid's editor service when the provider offers one. On OK it returns a new
 * ItemInfo built from the typed ID with the old data type and access rights; on any other result
 * it hands back the value it was given.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#endregion

namespace JalveVex.Framework.Connectivity
{
    /// <summary>
    /// Modal editor of an ItemInfo: a dialog where the item ID is entered; type and rights are kept.
    /// </summary>
    public class ItemBrowser : UITypeEditor
    {
        /// <summary>
        /// Modal makes the property grid offer a button that calls EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A value that is not an ItemInfo, null included, starts the dialog from
            // ItemInfo.Empty.
            ItemInfo item = value is ItemInfo ? (ItemInfo)value : ItemInfo.Empty;
            using (Form form = new Form())
            {
                TextBox idBox = new TextBox();
                Button ok = new Button();
                Button cancel = new Button();
                form.Text = "Item";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ClientSize = new Size(260, 70);
                idBox.SetBounds(8, 8, 244, 20);
                idBox.Text = item.ItemID;
                ok.SetBounds(96, 40, 75, 23);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                cancel.SetBounds(177, 40, 75, 23);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                form.Controls.AddRange(new Control[] { idBox, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                IWindowsFormsEditorService service = provider == null ? null :
                    (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                // Without a provider or editor service, the form is shown as a plain modal dialog.
                DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
                if (result != DialogResult.OK)
                {
                    return value;
                }
                return new ItemInfo(idBox.Text, item.DataType, item.AccessRights);
            }
        }
    }
}
