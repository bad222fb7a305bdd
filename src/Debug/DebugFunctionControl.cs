using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using Garviza.Util;

namespace Garviza.Debug {
    /// <summary>
    /// Editor for one method: the user sets the arguments in a property grid, and the button calls
    /// the method once with them on a pool thread.
    /// </summary>
    public class DebugFunctionControl: UserControl {
        /// <summary>
        /// Numbers the generated types, so overloads of one name get different type names.
        /// </summary>
        private static int typeCount = 0;

        private object baseObject;
        private MethodInfo mi;
        private Type propertyType;
        private object sendObject;

        public DebugFunctionControl(object baseObject, MethodInfo m, ModuleBuilder mb) {
            this.InitializeComponent();
            this.baseObject = baseObject;
            this.mi = m;
            this.function_grpbx.Text = m.Name;
            this.runFunction_btn.Text = m.Name + "()";
            // One public property per parameter lets the PropertyGrid edit the arguments. The
            // namespace keeps the name apart from the sweep control's types, which have none, and
            // the counter apart from overloads.
            TypeBuilder propertyBuilder = mb.DefineType("DebugFunctionControl." + m.Name + "_" + Interlocked.Increment(ref typeCount).ToString(), TypeAttributes.Public);
            MethodAttributes GetSetAttr = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
            foreach (ParameterInfo parameter in m.GetParameters()) {
                // The property carries the parameter's name, because runFunction_btn_Click reads
                // the values back by parameter name.
                PropertyBuilder propertyWrapper = propertyBuilder.DefineProperty(parameter.Name, System.Reflection.PropertyAttributes.HasDefault, parameter.ParameterType, null);
                FieldBuilder field = propertyBuilder.DefineField(parameter.Name, parameter.ParameterType, FieldAttributes.Private);

                MethodBuilder getPropMthdBldr = propertyBuilder.DefineMethod("get_" + field.Name, GetSetAttr, parameter.ParameterType, Type.EmptyTypes);
                ILGenerator getIl = getPropMthdBldr.GetILGenerator();
                getIl.Emit(OpCodes.Ldarg_0);
                getIl.Emit(OpCodes.Ldfld, field);
                getIl.Emit(OpCodes.Ret);

                MethodBuilder setPropMthdBldr = propertyBuilder.DefineMethod("set_" + field.Name, GetSetAttr, null, new Type[] { parameter.ParameterType });
                ILGenerator setIl = setPropMthdBldr.GetILGenerator();
                setIl.Emit(OpCodes.Ldarg_0);
                setIl.Emit(OpCodes.Ldarg_1);
                setIl.Emit(OpCodes.Stfld, field);
                setIl.Emit(OpCodes.Ret);

                propertyWrapper.SetGetMethod(getPropMthdBldr);
                propertyWrapper.SetSetMethod(setPropMthdBldr);
            }
            // Untouched values keep their type default: 0, false or null.
            this.propertyType = propertyBuilder.CreateType();
            this.sendObject = Activator.CreateInstance(this.propertyType);
            this.sendProperties.SelectedObject = this.sendObject;
            // A void method has no result to show.
            bool hasResult = this.mi.ReturnType != typeof(void);
            this.label1.Enabled = hasResult;
            this.result_tb.Enabled = hasResult;
        }

        private void runFunction_btn_Click(object sender, EventArgs e) {
            // Only showResult re-enables the button, so each control has at most one call active.
            this.runFunction_btn.Enabled = false;
            this.result_tb.Text = "";
            this.error_tb.Text = "";
            // The grid object is read here on the UI thread. Only the call happens on the pool
            // thread.
            object[] paras = this.mi.GetParameters().Select(p => this.propertyType.InvokeMember(p.Name, BindingFlags.GetProperty, null, this.sendObject, new object[] { })).ToArray();
            ThreadPool.QueueUserWorkItem(delegate { this.doCall(paras); });
        }

        private void doCall(object[] paras) {
            string resultStr = "";
            string errorStr = "";
            try {
                object result = this.mi.Invoke(this.baseObject, paras);
                if (this.mi.ReturnType != typeof(void)) {
                    // An array shows its elements, separated by spaces.
                    if (result is Array) {
                        resultStr = string.Join(" ", ((Array)result).Cast<object>());
                    } else {
                        resultStr = result == null ? "NULL" : result.ToString();
                    }
                }
            } catch (Exception ex) {
                // Invoke wraps exceptions thrown by the method in TargetInvocationException, so the
                // inner one is reported.
                Exception shown = ex.InnerException ?? ex;
                errorStr = shown.GetType().ToString() + ":" + shown.Message;
            }
            this.showResult(resultStr, errorStr);
        }

        /// <summary>
        /// Called from the pool thread, it re-enters itself on the UI thread through Invoke.
        /// </summary>
        private void showResult(string resultStr, string errorStr) {
            if (this.InvokeRequired) {
                this.Invoke(new EmptyDelegate(delegate { this.showResult(resultStr, errorStr); }));
                return;
            }
            this.result_tb.Text = resultStr;
            this.error_tb.Text = errorStr;
            this.runFunction_btn.Enabled = true;
        }

        #region Layout

        /// <summary>
        /// Builds the controls in code, in the sweep control's layout.
        /// </summary>
        private void InitializeComponent() {
            Translator tr = Translator.Instance;
            this.function_grpbx = new System.Windows.Forms.GroupBox();
            this.sendProperties = new System.Windows.Forms.PropertyGrid();
            this.runFunction_btn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.result_tb = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.error_tb = new System.Windows.Forms.TextBox();
            this.function_grpbx.SuspendLayout();
            this.SuspendLayout();
            // 
            // function_grpbx
            // 
            this.function_grpbx.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.function_grpbx.Controls.Add(this.sendProperties);
            this.function_grpbx.Controls.Add(this.runFunction_btn);
            this.function_grpbx.Controls.Add(this.label1);
            this.function_grpbx.Controls.Add(this.result_tb);
            this.function_grpbx.Controls.Add(this.label2);
            this.function_grpbx.Controls.Add(this.error_tb);
            this.function_grpbx.Location = new System.Drawing.Point(0, 0);
            this.function_grpbx.Margin = new System.Windows.Forms.Padding(0);
            this.function_grpbx.Name = "function_grpbx";
            this.function_grpbx.Size = new System.Drawing.Size(583, 150);
            this.function_grpbx.TabStop = false;
            this.function_grpbx.Text = "Function()";
            // 
            // sendProperties
            // 
            this.sendProperties.HelpVisible = false;
            this.sendProperties.Location = new System.Drawing.Point(9, 19);
            this.sendProperties.Name = "sendProperties";
            this.sendProperties.Size = new System.Drawing.Size(201, 125);
            this.sendProperties.TabIndex = 0;
            this.sendProperties.ToolbarVisible = false;
            // 
            // runFunction_btn
            // 
            this.runFunction_btn.Location = new System.Drawing.Point(216, 19);
            this.runFunction_btn.Name = "runFunction_btn";
            this.runFunction_btn.Size = new System.Drawing.Size(140, 23);
            this.runFunction_btn.TabIndex = 1;
            this.runFunction_btn.Text = "Function()";
            this.runFunction_btn.UseVisualStyleBackColor = true;
            this.runFunction_btn.Click += new System.EventHandler(this.runFunction_btn_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(359, 19);
            this.label1.Name = "label1";
            this.label1.Text = tr.translate("debugResult", "Resultat:");
            // 
            // result_tb
            // 
            this.result_tb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.result_tb.Location = new System.Drawing.Point(362, 35);
            this.result_tb.Multiline = true;
            this.result_tb.Name = "result_tb";
            this.result_tb.ReadOnly = true;
            this.result_tb.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.result_tb.Size = new System.Drawing.Size(210, 45);
            this.result_tb.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(359, 83);
            this.label2.Name = "label2";
            this.label2.Text = tr.translate("debugErrors", "Fehler:");
            // 
            // error_tb
            // 
            this.error_tb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.error_tb.Location = new System.Drawing.Point(362, 99);
            this.error_tb.Multiline = true;
            this.error_tb.Name = "error_tb";
            this.error_tb.ReadOnly = true;
            this.error_tb.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.error_tb.Size = new System.Drawing.Size(210, 45);
            this.error_tb.TabIndex = 3;
            // 
            // DebugFunctionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.function_grpbx);
            this.Name = "DebugFunctionControl";
            this.Size = new System.Drawing.Size(583, 150);
            this.function_grpbx.ResumeLayout(false);
            this.function_grpbx.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox function_grpbx;
        private System.Windows.Forms.PropertyGrid sendProperties;
        private System.Windows.Forms.Button runFunction_btn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox result_tb;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox error_tb;
    }
}
