/*
 * A form that creates its handle on the first show request but keeps itself hidden.
 */
using System.Windows.Forms;

namespace PQA_PC
{
    public class InvisibleForm : Form
    {
        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
                value = false;
            }

            base.SetVisibleCore(value);
        }
    }
}
