namespace PQA_PC
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class WaitWindowGUI
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal WaitWindowGUI()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PQA_PC.WaitWindowGUI", typeof(WaitWindowGUI).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Point button1_Location
        {
            get
            {
                object obj = ResourceManager.GetObject("button1.Location", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }

        internal static System.Drawing.Size button1_Size
        {
            get
            {
                object obj = ResourceManager.GetObject("button1.Size", resourceCulture);
                return ((System.Drawing.Size)(obj));
            }
        }

        internal static int button1_TabIndex
        {
            get
            {
                object obj = ResourceManager.GetObject("button1.TabIndex", resourceCulture);
                return ((int)(obj));
            }
        }

        internal static bool button1_Visible
        {
            get
            {
                object obj = ResourceManager.GetObject("button1.Visible", resourceCulture);
                return ((bool)(obj));
            }
        }

        internal static string buttonClose_Text
        {
            get
            {
                return ResourceManager.GetString("buttonClose.Text", resourceCulture);
            }
        }

        internal static System.Windows.Forms.AnchorStyles labelProcess_Anchor
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcess.Anchor", resourceCulture);
                return ((System.Windows.Forms.AnchorStyles)(obj));
            }
        }

        internal static System.Drawing.Point labelProcess_Location
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcess.Location", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }

        internal static System.Drawing.Size labelProcess_Size
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcess.Size", resourceCulture);
                return ((System.Drawing.Size)(obj));
            }
        }

        internal static int labelProcess_TabIndex
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcess.TabIndex", resourceCulture);
                return ((int)(obj));
            }
        }

        internal static string labelProcess_Text
        {
            get
            {
                return ResourceManager.GetString("labelProcess.Text", resourceCulture);
            }
        }

        internal static System.Drawing.ContentAlignment labelProcess_TextAlign
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcess.TextAlign", resourceCulture);
                return ((System.Drawing.ContentAlignment)(obj));
            }
        }

        internal static bool labelProcess_Visible
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcess.Visible", resourceCulture);
                return ((bool)(obj));
            }
        }

        internal static System.Windows.Forms.AnchorStyles labelProcVal_Anchor
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcVal.Anchor", resourceCulture);
                return ((System.Windows.Forms.AnchorStyles)(obj));
            }
        }

        internal static System.Drawing.Point labelProcVal_Location
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcVal.Location", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }

        internal static System.Drawing.Size labelProcVal_Size
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcVal.Size", resourceCulture);
                return ((System.Drawing.Size)(obj));
            }
        }

        internal static int labelProcVal_TabIndex
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcVal.TabIndex", resourceCulture);
                return ((int)(obj));
            }
        }

        internal static System.Drawing.ContentAlignment labelProcVal_TextAlign
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcVal.TextAlign", resourceCulture);
                return ((System.Drawing.ContentAlignment)(obj));
            }
        }

        internal static bool labelProcVal_Visible
        {
            get
            {
                object obj = ResourceManager.GetObject("labelProcVal.Visible", resourceCulture);
                return ((bool)(obj));
            }
        }

        internal static System.Windows.Forms.AnchorStyles labelTimeLeft_Anchor
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeLeft.Anchor", resourceCulture);
                return ((System.Windows.Forms.AnchorStyles)(obj));
            }
        }

        internal static System.Drawing.Point labelTimeLeft_Location
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeLeft.Location", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }

        internal static System.Drawing.Size labelTimeLeft_Size
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeLeft.Size", resourceCulture);
                return ((System.Drawing.Size)(obj));
            }
        }

        internal static int labelTimeLeft_TabIndex
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeLeft.TabIndex", resourceCulture);
                return ((int)(obj));
            }
        }

        internal static string labelTimeLeft_Text
        {
            get
            {
                return ResourceManager.GetString("labelTimeLeft.Text", resourceCulture);
            }
        }

        internal static System.Drawing.ContentAlignment labelTimeLeft_TextAlign
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeLeft.TextAlign", resourceCulture);
                return ((System.Drawing.ContentAlignment)(obj));
            }
        }

        internal static bool labelTimeLeft_Visible
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeLeft.Visible", resourceCulture);
                return ((bool)(obj));
            }
        }

        internal static System.Windows.Forms.AnchorStyles labelTimeVal_Anchor
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeVal.Anchor", resourceCulture);
                return ((System.Windows.Forms.AnchorStyles)(obj));
            }
        }

        internal static System.Drawing.Point labelTimeVal_Location
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeVal.Location", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }

        internal static System.Drawing.Size labelTimeVal_Size
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeVal.Size", resourceCulture);
                return ((System.Drawing.Size)(obj));
            }
        }

        internal static int labelTimeVal_TabIndex
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeVal.TabIndex", resourceCulture);
                return ((int)(obj));
            }
        }

        internal static System.Drawing.ContentAlignment labelTimeVal_TextAlign
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeVal.TextAlign", resourceCulture);
                return ((System.Drawing.ContentAlignment)(obj));
            }
        }

        internal static bool labelTimeVal_Visible
        {
            get
            {
                object obj = ResourceManager.GetObject("labelTimeVal.Visible", resourceCulture);
                return ((bool)(obj));
            }
        }

        internal static System.Windows.Forms.AnchorStyles Marque_Anchor
        {
            get
            {
                object obj = ResourceManager.GetObject("Marque.Anchor", resourceCulture);
                return ((System.Windows.Forms.AnchorStyles)(obj));
            }
        }

        internal static System.Drawing.Point Marque_Location
        {
            get
            {
                object obj = ResourceManager.GetObject("Marque.Location", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }

        internal static System.Drawing.Size Marque_Size
        {
            get
            {
                object obj = ResourceManager.GetObject("Marque.Size", resourceCulture);
                return ((System.Drawing.Size)(obj));
            }
        }

        internal static int Marque_TabIndex
        {
            get
            {
                object obj = ResourceManager.GetObject("Marque.TabIndex", resourceCulture);
                return ((int)(obj));
            }
        }

        internal static System.Windows.Forms.AnchorStyles MessageLabel_Anchor
        {
            get
            {
                object obj = ResourceManager.GetObject("MessageLabel.Anchor", resourceCulture);
                return ((System.Windows.Forms.AnchorStyles)(obj));
            }
        }

        internal static System.Drawing.Point MessageLabel_Location
        {
            get
            {
                object obj = ResourceManager.GetObject("MessageLabel.Location", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }

        internal static System.Drawing.Size MessageLabel_Size
        {
            get
            {
                object obj = ResourceManager.GetObject("MessageLabel.Size", resourceCulture);
                return ((System.Drawing.Size)(obj));
            }
        }

        internal static int MessageLabel_TabIndex
        {
            get
            {
                object obj = ResourceManager.GetObject("MessageLabel.TabIndex", resourceCulture);
                return ((int)(obj));
            }
        }

        internal static string MessageLabel_Text
        {
            get
            {
                return ResourceManager.GetString("MessageLabel.Text", resourceCulture);
            }
        }

        internal static System.Drawing.ContentAlignment MessageLabel_TextAlign
        {
            get
            {
                object obj = ResourceManager.GetObject("MessageLabel.TextAlign", resourceCulture);
                return ((System.Drawing.ContentAlignment)(obj));
            }
        }

        internal static System.Drawing.Point timer1_TrayLocation
        {
            get
            {
                object obj = ResourceManager.GetObject("timer1.TrayLocation", resourceCulture);
                return ((System.Drawing.Point)(obj));
            }
        }
    }
}
