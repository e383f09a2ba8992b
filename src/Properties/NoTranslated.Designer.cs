namespace PQA_PC.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class NoTranslated
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal NoTranslated()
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PQA_PC.Properties.NoTranslated", typeof(NoTranslated).Assembly);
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

        internal static string button1_Text
        {
            get
            {
                return ResourceManager.GetString("button1.Text", resourceCulture);
            }
        }

        internal static string button2_Text
        {
            get
            {
                return ResourceManager.GetString("button2.Text", resourceCulture);
            }
        }

        internal static string menuStrip1_Text
        {
            get
            {
                return ResourceManager.GetString("menuStrip1.Text", resourceCulture);
            }
        }

        internal static string menuStrip2_Text
        {
            get
            {
                return ResourceManager.GetString("menuStrip2.Text", resourceCulture);
            }
        }

        internal static string Report_ReportWorkerMethod_DALNELOR__Inc_
        {
            get
            {
                return ResourceManager.GetString("Report_ReportWorkerMethod_DALNELOR__Inc_", resourceCulture);
            }
        }

        internal static string Report_ReportWorkerMethod_DALNELOR_Power_Quality_Analyzer
        {
            get
            {
                return ResourceManager.GetString("Report_ReportWorkerMethod_DALNELOR_Power_Quality_Analyzer", resourceCulture);
            }
        }

        internal static string Report_ReportWorkerMethod_DALNELOR560
        {
            get
            {
                return ResourceManager.GetString("Report_ReportWorkerMethod_DALNELOR560", resourceCulture);
            }
        }

        internal static string toolStrip1_Text
        {
            get
            {
                return ResourceManager.GetString("toolStrip1.Text", resourceCulture);
            }
        }

        internal static string toolStrip2_Text
        {
            get
            {
                return ResourceManager.GetString("toolStrip2.Text", resourceCulture);
            }
        }

        internal static string toolStrip3_Text
        {
            get
            {
                return ResourceManager.GetString("toolStrip3.Text", resourceCulture);
            }
        }

        internal static string toolStrip4_Text
        {
            get
            {
                return ResourceManager.GetString("toolStrip4.Text", resourceCulture);
            }
        }

        internal static string toolStripButton1_Text
        {
            get
            {
                return ResourceManager.GetString("toolStripButton1.Text", resourceCulture);
            }
        }

        internal static string toolStripButton11_Text
        {
            get
            {
                return ResourceManager.GetString("toolStripButton11.Text", resourceCulture);
            }
        }
    }
}
