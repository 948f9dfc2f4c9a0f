/*
 * Lets a property grid edit a decimal value through a NumericUpDown shown in a drop-down under the
 * property.
 */
using System;
using System.Drawing.Design;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace BrivaNor.Formulare.Designer
{
    public class NumericUpDownUI : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
            IServiceProvider provider, object value)
        {
            // Without a context, an instance or a service provider, the base editor handles the
            // value.
            if (context == null || context.Instance == null || provider == null)
            {
                return base.EditValue(context, provider, value);
            }

            NumericUpDown upDownCtrl = new NumericUpDown();
            upDownCtrl.Dock = DockStyle.Fill;
            // The value must be a boxed decimal, or the cast throws. A new NumericUpDown keeps its
            // default range of 0 to 100, so a value of 150 throws ArgumentOutOfRangeException
            // here.
            upDownCtrl.Value = (decimal)value;
            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // Blocks until the drop-down closes. The control's value is then returned as the new
            // value, and the control is released.
            editorService.DropDownControl(upDownCtrl);
            using (upDownCtrl) return upDownCtrl.Value;
        }
    }
}
