/*
 * A Windows Forms control that calls one method of a target object many times with generated
 * arguments, then lists each return value and each exception. The constructor emits a type with
 * one property per parameter into the shared module, so two PropertyGrids can edit a minimum and a
 * maximum argument set. The button builds every argument array on the UI thread, either as fixed
 * edge values per type or as a numeric sweep between the two sets. It then hands the list to a
 * thread-pool worker. The worker invokes the method for each array and marshals its text, and the
 * button's re-enable, back through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Garviza.Util;
using System.Threading;

namespace Garviza.Debug {
    public class DebugFunctionSweepControl: UserControl {
        private object baseObject;
        private MethodInfo mi;
        private ModuleBuilder mb;
        /// <summary>
        /// Emitted type whose properties mirror the method's parameters; the min and max edit
        /// objects are both instances of it.
        /// </summary>
        private Type propertyType;
        /// <summary>
        /// Set by the first non-void result in doTests and then kept, so the result type is defined
        /// in the module only once per control.
        /// </summary>
        private Type resultType;
        /// <summary>
        /// Bound to the min grid. When Sweep is chosen, its property values are read as the lower
        /// bounds; maxSendObject gives the upper ones.
        /// </summary>
        private object minSendObject;
        private object maxSendObject;
        private object resultObjectPropertie;
        /// <summary>
        /// Full type names treated as plain values: they get edge or sweep arguments, and their
        /// results print with ToString. Array parameters are excluded separately, so Byte[] only
        /// affects how results print.
        /// </summary>
        private List<String> simpleTypes;
        /// <summary>
        /// Step added on each sweep pass. It starts at 1 and changes only through a positive entry
        /// in the increment box.
        /// </summary>
        private double sweepIncrement;

        public MethodInfo Mi {
            get { return this.mi; }
        }

        public DebugFunctionSweepControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the default constructor so the designer controls exist before their texts and
        /// grids are set.
        /// </summary>
        public DebugFunctionSweepControl(object baseObject, MethodInfo m, ModuleBuilder mb):
            this() {
            this.baseObject = baseObject;
            this.mi = m;
            this.mb = mb;
            this.function_grpbx.Text = m.Name;
            this.runFunction_btn.Text = m.Name + "()";
            this.sweepIncrement = 1;

            this.simpleTypes = new List<string>();
            this.simpleTypes.Add("System.SByte");
            this.simpleTypes.Add("System.Int16");
            this.simpleTypes.Add("System.Int32");
            this.simpleTypes.Add("System.Int64");
            this.simpleTypes.Add("System.Byte");
            this.simpleTypes.Add("System.Byte[]");
            this.simpleTypes.Add("System.UInt16");
            this.simpleTypes.Add("System.UInt32");
            this.simpleTypes.Add("System.UInt64");
            this.simpleTypes.Add("System.Single");
            this.simpleTypes.Add("System.Double");
            this.simpleTypes.Add("System.Decimal");
            this.simpleTypes.Add("System.Boolean");
            this.simpleTypes.Add("System.Char");
            this.simpleTypes.Add("System.String");
            // The type name joins the method name with its hash code to tell apart overloads that
            // share a name in the shared module.
            TypeBuilder propertyBuilder = mb.DefineType(m.Name + "Sweep_" + m.GetHashCode().ToString() + "_propertie", TypeAttributes.Public);

            // add All Parameters from the Method
            foreach (ParameterInfo parameter in m.GetParameters()) {
                // Each parameter becomes a public property backed by a private field of the same
                // name and type. The PropertyGrid lists and edits these, and runFunction_btn_Click
                // later reads them back by parameter name.
                PropertyBuilder propertyWrapper = propertyBuilder.DefineProperty(parameter.Name, System.Reflection.PropertyAttributes.HasDefault, parameter.ParameterType, null);
                FieldBuilder field = propertyBuilder.DefineField(parameter.Name, parameter.ParameterType, FieldAttributes.Private);
                MethodAttributes GetSetAttr = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

                MethodBuilder getPropMthdBldr = propertyBuilder.DefineMethod("get_" + field.Name,
                        GetSetAttr, parameter.ParameterType, Type.EmptyTypes);

                ILGenerator getIl = getPropMthdBldr.GetILGenerator();

                // Getter body: load this, read the backing field, return it.
                getIl.Emit(OpCodes.Ldarg_0);
                getIl.Emit(OpCodes.Ldfld, field);
                getIl.Emit(OpCodes.Ret);

                MethodBuilder setPropMthdBldr =
                    propertyBuilder.DefineMethod("set_" + field.Name,
                          GetSetAttr,
                          null, new Type[] { parameter.ParameterType });

                ILGenerator setIl = setPropMthdBldr.GetILGenerator();

                // Setter body: load this and the incoming value, then store the value in the
                // backing field.
                setIl.Emit(OpCodes.Ldarg_0);
                setIl.Emit(OpCodes.Ldarg_1);
                setIl.Emit(OpCodes.Stfld, field);
                setIl.Emit(OpCodes.Ret);

                propertyWrapper.SetGetMethod(getPropMthdBldr);
                propertyWrapper.SetSetMethod(setPropMthdBldr);
            }
            // CreateType finishes the type, and two separate instances keep min and max apart. New
            // instances hold default field values, so numbers start at 0, bools at false and
            // strings at null.
            this.propertyType = propertyBuilder.CreateType();
            this.minSendObject = Activator.CreateInstance(propertyType);
            this.maxSendObject = Activator.CreateInstance(propertyType);
            this.minSendProperties.SelectedObject = this.minSendObject;
            this.maxSendProperties.SelectedObject = this.maxSendObject;
            // A void method has no result to show, so the result label and box are disabled.
            if (this.mi.ReturnType.FullName == "System.Void") {
                this.label2.Enabled = false;
                this.result_tb.Enabled = false;
            } else {
                this.label2.Enabled = true;
                this.result_tb.Enabled = true;
            }
        }

        /// <summary>
        /// Handles CheckedChanged for both radio buttons; reading sweep_rdio.Checked gives the
        /// right state whichever one fired.
        /// </summary>
        private void sweep_rdio_CheckedChanged(object sender, EventArgs e) {
            this.label5.Enabled = this.sweep_rdio.Checked;
            this.inc_tb.Enabled = this.sweep_rdio.Checked;
        }

        /// <summary>
        /// Text that fails to parse, or parses to zero or less, keeps the previous step. A zero or
        /// negative step would never let the sweep loop reach its maximum.
        /// </summary>
        private void inc_tb_TextChanged(object sender, EventArgs e) {
            double increment;
            if (double.TryParse(this.inc_tb.Text, out increment) && increment > 0) {
                this.sweepIncrement = increment;
            }
        }

        /// <summary>
        /// Disables the button until finishTest runs and clears both boxes, because log and error
        /// only append. Every argument array is built here on the UI thread before the worker
        /// starts.
        /// </summary>
        private void runFunction_btn_Click(object sender, System.EventArgs e) {
            this.runFunction_btn.Enabled = false;
            ParameterInfo[] parameters = mi.GetParameters();
            this.result_tb.Text = "";
            this.error_tb.Text = "";

            List<object[]> runs;
            if (minMax_rdio.Checked) {
                runs = this.getMinMaxRuns(parameters);
            } else {
                object[] minValues = new object[parameters.Length];
                object[] maxValues = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++) {
                    // Each bound is read from the emitted objects by the parameter name, so the
                    // i-th value lines up with the i-th parameter.
                    minValues[i] = this.propertyType.InvokeMember(parameters[i].Name, BindingFlags.GetProperty, null, this.minSendObject, new object[]{});
                    maxValues[i] = this.propertyType.InvokeMember(parameters[i].Name, BindingFlags.GetProperty, null, this.maxSendObject, new object[]{});
                }
                runs = this.getSweepRuns(minValues, maxValues, parameters);
            }

            // The count shown is the number of Invoke calls the worker will make.
            this.testCnt_tb.Text = runs.Count.ToString();
            // The anonymous method captures runs; from here only the worker uses the list.
            ThreadPool.QueueUserWorkItem(delegate {this.doTests(runs);});
        }

        /// <summary>
        /// Invokes the method once per argument array and gathers result and error text into two
        /// strings, which are written to the boxes once at the end. Each run has its own try, so a
        /// failing call is recorded and the loop goes on.
        /// </summary>
        private void doTests(List<object[]> runs) {
            string errorStr = "";
            string resultStr = "";
            for (int i = 0; i < runs.Count; i++) {
                try {
                    // MethodInfo.Invoke wraps an exception thrown inside the called method in a
                    // TargetInvocationException; the catch below reports the inner one.
                    object subResult = mi.Invoke(this.baseObject, runs[i]);
                    if (mi.ReturnType.FullName != "System.Void") {
                        // The result type is emitted on the first non-void result and kept in the
                        // field, so later runs and later clicks skip this block.
                        if (resultType == null) {
                            TypeBuilder resultPropertieBuilder = this.mb.DefineType("sweepresult_" + mi.Name + "_" + mi.GetHashCode().ToString() + "_propertie", TypeAttributes.Public);
                            FieldBuilder resultField = resultPropertieBuilder.DefineField("result", mi.ReturnType, FieldAttributes.Private);
                            PropertyBuilder resultProperty = resultPropertieBuilder.DefineProperty("Result", System.Reflection.PropertyAttributes.HasDefault, mi.ReturnType, null);

                            MethodAttributes GetSetAttr = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
                            MethodBuilder getPropMthdBldr = resultPropertieBuilder.DefineMethod("get_" + resultField.Name,
                                GetSetAttr, mi.ReturnType, Type.EmptyTypes);

                            ILGenerator getIl = getPropMthdBldr.GetILGenerator();

                            getIl.Emit(OpCodes.Ldarg_0);
                            getIl.Emit(OpCodes.Ldfld, resultField);
                            getIl.Emit(OpCodes.Ret);

                            MethodBuilder setPropMthdBldr =
                                resultPropertieBuilder.DefineMethod("set_" + resultField.Name,
                                    GetSetAttr,
                                    null, new Type[] { mi.ReturnType });

                            ILGenerator setIl = setPropMthdBldr.GetILGenerator();

                            setIl.Emit(OpCodes.Ldarg_0);
                            setIl.Emit(OpCodes.Ldarg_1);
                            setIl.Emit(OpCodes.Stfld, resultField);
                            setIl.Emit(OpCodes.Ret);

                            resultProperty.SetGetMethod(getPropMthdBldr);
                            resultProperty.SetSetMethod(setPropMthdBldr);

                            this.resultType = resultPropertieBuilder.CreateType();
                            this.resultObjectPropertie = Activator.CreateInstance(this.resultType);

                        }
                        // The print form is chosen by the runtime type of the result. A null
                        // result makes GetType throw, so that run is listed among the errors as a
                        // NullReferenceException.
                        if (this.simpleTypes.Contains(subResult.GetType().ToString())) {
                            // ToString of an array gives only its type name, so each element
                            // follows on its own line as index:value, e.g. a first byte of 7
                            // prints as 0:7.
                            if (subResult.GetType().IsArray) {
                                resultStr += "Result :" + i.ToString() + " :" + subResult.ToString() + "\t" + this.parasToStr(runs[i]) + "\r\n";
                                int index = 0;
                                foreach (var o in (Array)subResult) {
                                    resultStr += "\t" + index.ToString() + ":" + o.ToString() + "\r\n";
                                    index++;
                                }
                            } else {
                                resultStr += "Result " + i.ToString() + ":\t" + subResult.ToString() + "\t" + this.parasToStr(runs[i]) + "\r\n";
                            }
                        } else {
                            // Any other result is shown by reading each readable public property.
                            // Null values are left out, and a getter that throws prints the
                            // property name with Error.
                            PropertyInfo[] pis = subResult.GetType().GetProperties();
                            resultStr = resultStr + "Result " + i.ToString() + "\r\n";
                            resultStr = resultStr + "Parameter:" + this.parasToStr(runs[i]);
                            foreach (PropertyInfo pi in pis) {
                                if (pi.CanRead) {
                                    try {
                                        object value = subResult.GetType().InvokeMember(pi.Name, BindingFlags.GetProperty, null, subResult, new object[] { });
                                        if (value != null) {
                                            resultStr += pi.Name + ":" + value.ToString() + "\r\n";
                                        }
                                    } catch (TargetInvocationException) {
                                        resultStr += pi.Name + ": Error";
                                    }
                                }

                            }
                            resultStr += "\r\n";
                        }
                    }
                } catch (Exception ex) {
                    // Exceptions raised by Invoke itself, such as an argument that does not fit
                    // its parameter, have no inner exception and are reported as they are. Wrapped
                    // exceptions report the inner exception's type and message.
                    if (ex.InnerException == null) {
                        errorStr += "Result: " + i.ToString() + " \r\n" + ex.GetType().ToString() + ":" + ex.Message + "\r\n" + "Paras:" + this.parasToStr(runs[i]) + "\r\n";
                    } else {
                        errorStr += "Result: " + i.ToString() + " \r\n" + ex.InnerException.GetType().ToString() + ":" + ex.InnerException.Message + "\r\n" + "Paras:" + this.parasToStr(runs[i]) + "\r\n";
                    }
                }
            }
            // Both strings go out only after the last run, so the boxes stay empty while a long
            // run list is still working.
            this.log(resultStr);
            this.error(errorStr);

            // The button is re-enabled last, after both texts have been sent.
            this.finishTest();
        }

        /// <summary>
        /// Formats arguments as a parenthesised, comma-separated list with NULL for null, e.g. 5
        /// and null give (5,NULL). The trailing comma is removed, and an empty array gives ().
        /// </summary>
        private string parasToStr(object[] paras) {
            string str = "(";
            foreach (var o in paras) {
                if (o != null) {
                    str += o.ToString() + ",";
                } else {
                    str += "NULL" + ",";
                }
            }
            return (paras.Length > 0 ? str.Remove(str.Length - 1) : str) + ")";
        }

        /// <summary>
        /// Called from the worker thread. When the box belongs to another thread, the method
        /// re-enters itself on the UI thread through Invoke, which waits until the text is
        /// appended.
        /// </summary>
        private void log(string str) {
            if (this.result_tb.InvokeRequired) {
                this.result_tb.Invoke(new StringDelegate(this.log), str);
            } else {
                this.result_tb.Text += str;
            }
        }

        /// <summary>
        /// Same marshalling as log, for the error box.
        /// </summary>
        private void error(string str) {
            if (this.error_tb.InvokeRequired) {
                this.error_tb.Invoke(new StringDelegate(this.error), str);
            } else {
                this.error_tb.Text += str;
            }
        }

        /// <summary>
        /// Same pattern without an argument: the button is enabled again on the UI thread.
        /// </summary>
        private void finishTest() {
            if (this.runFunction_btn.InvokeRequired) {
                this.runFunction_btn.Invoke(new EmptyDelegate(this.finishTest));
            } else {
                this.runFunction_btn.Enabled = true;
            }
        }

        #region Parameter ranges

        /// <summary>
        /// With zero parameters, one empty argument array is still returned so the method is called
        /// once; the recursive overload would otherwise index into an empty parameter array.
        /// </summary>
        private List<object[]> getMinMaxRuns(ParameterInfo[] paras) {
            List<object[]> runs = new List<object[]>();
            if (paras.Length == 0) {
                runs.Add(new object[0]);
                return runs;
            }
            this.getMinMaxRuns(new object[paras.Length], 0, paras, runs);
            return runs;
        }

        /// <summary>
        /// Fills the argument at index and recurses to the next one. The last parameter adds the
        /// finished array to runs. The count is the product over the parameters: bool and string
        /// give 3 each, other simple types 4, anything else (arrays too) 1. So (int, bool) gives
        /// 12 runs.
        /// </summary>
        private void getMinMaxRuns(object[] paraMask, int index, ParameterInfo[] paras, List<object[]> runs) {
            string parameterType = paras[index].ParameterType.FullName;
            // Array types fail this test even though Byte[] is in the simple list, so they fall
            // through to the single-null branch.
            if (this.simpleTypes.Contains(parameterType) && !paras[index].ParameterType.IsArray) {
                //make min - max loop
                if (parameterType == "System.Boolean") {
                    for (int i = 0; i <3; i++) {
                        object[] newMask = copyMask(paraMask);
                        switch (i) {
                            case 0:
                                newMask[index] = true;
                                break;
                            case 1:
                                newMask[index] = false;
                                break;
                            case 2:
                                newMask[index] = null;
                                break;
                        }
                        if (index < (paras.Length - 1)) {
                            this.getMinMaxRuns(newMask, index + 1, paras, runs);
                        } else {
                            runs.Add(newMask);
                        }
                    }
                    return;
                } else if (parameterType == "System.String") {
                    // The third pass assigns nothing, so the slot keeps the null it already held
                    // in the copied mask.
                    for (int i = 0; i < 3; i++) {
                        object[] newMask = copyMask(paraMask);
                        switch (i) {
                            case 0:
                                newMask[index] = null;
                                break;
                            case 1:
                                newMask[index] = "";
                                break;
                        }
                        if (index < (paras.Length - 1)) {
                            this.getMinMaxRuns(newMask, index + 1, paras, runs);
                        } else {
                            runs.Add(newMask);
                        }
                    }
                    return;
                }
                // Remaining simple types get MinValue, MaxValue, zero and null. The bounds are
                // read through reflection from the type's public static fields.
                for (int i = 0; i < 4; i++) {
                    object[] newMask = copyMask(paraMask);
                    switch (i) {
                        case 0:
                            newMask[index] = paras[index].ParameterType.GetField("MinValue").GetValue(null);
                            break;
                        case 1:
                            newMask[index] = paras[index].ParameterType.GetField("MaxValue").GetValue(null);
                            break;
                        case 2:
                            // Zero of the parameter type, so that Invoke accepts it.
                            newMask[index] = Convert.ChangeType(0, paras[index].ParameterType);
                            break;
                        case 3:
                            newMask[index] = null;
                            break;
                    }
                    // Earlier parameters vary slowest: each value set here is combined with every
                    // value of the later parameters before the next value is tried.
                    if (index < (paras.Length - 1)) {
                        this.getMinMaxRuns(newMask, index + 1, paras, runs);
                    } else {
                        runs.Add(newMask);
                    }
                }

            } else {
                // A type outside the simple list contributes a single null, so it does not
                // multiply the run count.
                object[] newMask = copyMask(paraMask);
                newMask[index] = null;
                if (index < (paras.Length - 1)) {
                    this.getMinMaxRuns(newMask, index + 1, paras, runs);
                } else {
                    runs.Add(newMask);
                }
            }
        }

        /// <summary>
        /// As with min/max, zero parameters give one empty argument array so the method still runs
        /// once.
        /// </summary>
        private List<object[]> getSweepRuns(object[] minValues, object[] maxValues, ParameterInfo[] paras) {
            List<object[]> runs = new List<object[]>();
            if (paras.Length == 0) {
                runs.Add(new object[0]);
                return runs;
            }
            this.getSweepRuns(new object[paras.Length], minValues, maxValues, 0, paras, runs);
            return runs;
        }

        private void getSweepRuns(object[] paraMask, object[] minValues, object[] maxValues, int index, ParameterInfo[] paras, List<object[]> runs) {
            string parameterType = paras[index].ParameterType.FullName;
            if (this.simpleTypes.Contains(parameterType) && !paras[index].ParameterType.IsArray) {
                //make min - max loop
                if (parameterType == "System.Boolean") {
                    // Equal bounds give one run with that value; different bounds give one run for
                    // each.
                    if ((bool)minValues[index] != (bool)maxValues[index]) {
                        for (int i = 0; i < 2; i++) {
                            object[] newMask = copyMask(paraMask);
                            switch (i) {
                                case 0:
                                    newMask[index] = minValues[index];
                                    break;
                                case 1:
                                    newMask[index] = maxValues[index];
                                    break;
                            }
                            if (index < (paras.Length - 1)) {
                                this.getSweepRuns(newMask, minValues, maxValues, index + 1, paras, runs);
                            } else {
                                runs.Add(newMask);
                            }
                        }
                    } else {
                        object[] newMask = copyMask(paraMask);
                        newMask[index] = minValues[index];
                        if (index < (paras.Length - 1)) {
                            this.getSweepRuns(newMask, minValues, maxValues, index + 1, paras, runs);
                        } else {
                            runs.Add(newMask);
                        }
                    }
                    return;
                } else if (parameterType == "System.String" || parameterType == "System.Char") {
                    // A char is not a number either: like a string it runs its two bounds and
                    // null.
                    for (int i = 0; i < 3; i++) {
                        object[] newMask = copyMask(paraMask);
                        switch (i) {
                            case 0:
                                newMask[index] = minValues[index];
                                break;
                            case 1:
                                newMask[index] = maxValues[index];
                                break;
                        }
                        if (index < (paras.Length - 1)) {
                            this.getSweepRuns(newMask, minValues, maxValues, index + 1, paras, runs);
                        } else {
                            runs.Add(newMask);
                        }
                    }
                    return;
                }
                // The sweep runs in double. d starts at the min, each pass ends by adding the
                // step, and the loop step rounds d to 8 decimals to keep added floating error
                // small. With min 0, max 1 and step 0.4, the loop yields 0, 0.4 and 0.8, and the
                // block below adds 1. If the min is not below the max, the loop runs zero times
                // and only the max is used.
                for (double d = double.Parse(minValues[index].ToString()); d < double.Parse(maxValues[index].ToString()); d = Math.Round(d, 8)) {
                    object[] newMask = copyMask(paraMask);
                    // ChangeType turns the double back into the parameter's own type, so Invoke
                    // receives a boxed value of the matching type.
                    newMask[index] = Convert.ChangeType(d, paras[index].ParameterType);
                    if (index < (paras.Length - 1)) {
                        this.getSweepRuns(newMask, minValues, maxValues, index + 1, paras, runs);
                    } else {
                        runs.Add(newMask);
                    }
                    d += this.sweepIncrement;
                }
                //add max
                object[] newMask2 = copyMask(paraMask);
                // The loop stops before reaching the max, so the max itself is added here exactly
                // once.
                newMask2[index] = maxValues[index];
                if (index < (paras.Length - 1)) {
                    this.getSweepRuns(newMask2, minValues, maxValues, index + 1, paras, runs);
                } else {
                    runs.Add(newMask2);
                }
            } else {
                // A parameter type outside the simple list, or an array, is always passed as null.
                object[] newMask = copyMask(paraMask);
                newMask[index] = null;
                if (index < (paras.Length - 1)) {
                    this.getSweepRuns(newMask, minValues, maxValues, index + 1, paras, runs);
                } else {
                    runs.Add(newMask);
                }
            }
        }

        /// <summary>
        /// Gives each branch its own array. runs keeps references, so writing into a shared mask
        /// would also change arrays already added.
        /// </summary>
        private object[] copyMask(object[] mask) {
            object[] newMask = new object[mask.Length];
            for (int i = 0; i < mask.Length; i++) {
                newMask[i] = mask[i];
            }
            return newMask;
        }

        #endregion

        #region Windows Forms Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.function_grpbx = new System.Windows.Forms.GroupBox();
            this.testCnt_tb = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.inc_tb = new System.Windows.Forms.TextBox();
            this.error_tb = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.sweep_rdio = new System.Windows.Forms.RadioButton();
            this.minMax_rdio = new System.Windows.Forms.RadioButton();
            this.result_tb = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.maxSendProperties = new System.Windows.Forms.PropertyGrid();
            this.runFunction_btn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.minSendProperties = new System.Windows.Forms.PropertyGrid();
            this.function_grpbx.SuspendLayout();
            this.SuspendLayout();
            // 
            // function_grpbx
            // 
            this.function_grpbx.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.function_grpbx.Controls.Add(this.testCnt_tb);
            this.function_grpbx.Controls.Add(this.label6);
            this.function_grpbx.Controls.Add(this.label5);
            this.function_grpbx.Controls.Add(this.inc_tb);
            this.function_grpbx.Controls.Add(this.error_tb);
            this.function_grpbx.Controls.Add(this.label4);
            this.function_grpbx.Controls.Add(this.sweep_rdio);
            this.function_grpbx.Controls.Add(this.minMax_rdio);
            this.function_grpbx.Controls.Add(this.result_tb);
            this.function_grpbx.Controls.Add(this.label3);
            this.function_grpbx.Controls.Add(this.maxSendProperties);
            this.function_grpbx.Controls.Add(this.runFunction_btn);
            this.function_grpbx.Controls.Add(this.label2);
            this.function_grpbx.Controls.Add(this.label1);
            this.function_grpbx.Controls.Add(this.minSendProperties);
            this.function_grpbx.Location = new System.Drawing.Point(0, 0);
            this.function_grpbx.Margin = new System.Windows.Forms.Padding(0);
            this.function_grpbx.Name = "function_grpbx";
            this.function_grpbx.Size = new System.Drawing.Size(583, 296);
            this.function_grpbx.TabIndex = 1;
            this.function_grpbx.TabStop = false;
            this.function_grpbx.Text = "Function()";
            // 
            // testCnt_tb
            // 
            this.testCnt_tb.Location = new System.Drawing.Point(256, 236);
            this.testCnt_tb.Name = "testCnt_tb";
            this.testCnt_tb.ReadOnly = true;
            this.testCnt_tb.Size = new System.Drawing.Size(100, 20);
            this.testCnt_tb.TabIndex = 16;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(216, 239);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(36, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "Tests:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(216, 190);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(25, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Inc:";
            // 
            // inc_tb
            // 
            this.inc_tb.Enabled = false;
            this.inc_tb.Location = new System.Drawing.Point(256, 187);
            this.inc_tb.Name = "inc_tb";
            this.inc_tb.Size = new System.Drawing.Size(100, 20);
            this.inc_tb.TabIndex = 13;
            this.inc_tb.Text = "1";
            this.inc_tb.TextChanged += new System.EventHandler(this.inc_tb_TextChanged);
            // 
            // error_tb
            // 
            this.error_tb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.error_tb.Location = new System.Drawing.Point(362, 187);
            this.error_tb.Multiline = true;
            this.error_tb.Name = "error_tb";
            this.error_tb.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.error_tb.Size = new System.Drawing.Size(210, 103);
            this.error_tb.TabIndex = 12;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(359, 171);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(37, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Errors:";
            // 
            // sweep_rdio
            // 
            this.sweep_rdio.AutoSize = true;
            this.sweep_rdio.Location = new System.Drawing.Point(257, 126);
            this.sweep_rdio.Name = "sweep_rdio";
            this.sweep_rdio.Size = new System.Drawing.Size(58, 17);
            this.sweep_rdio.TabIndex = 10;
            this.sweep_rdio.TabStop = true;
            this.sweep_rdio.Text = "Sweep";
            this.sweep_rdio.UseVisualStyleBackColor = true;
            this.sweep_rdio.CheckedChanged += new System.EventHandler(this.sweep_rdio_CheckedChanged);
            // 
            // minMax_rdio
            // 
            this.minMax_rdio.AutoSize = true;
            this.minMax_rdio.Checked = true;
            this.minMax_rdio.Location = new System.Drawing.Point(257, 104);
            this.minMax_rdio.Name = "minMax_rdio";
            this.minMax_rdio.Size = new System.Drawing.Size(67, 17);
            this.minMax_rdio.TabIndex = 9;
            this.minMax_rdio.TabStop = true;
            this.minMax_rdio.Text = "Min/Max";
            this.minMax_rdio.UseVisualStyleBackColor = true;
            this.minMax_rdio.CheckedChanged += new System.EventHandler(this.sweep_rdio_CheckedChanged);
            // 
            // result_tb
            // 
            this.result_tb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.result_tb.Location = new System.Drawing.Point(362, 40);
            this.result_tb.Multiline = true;
            this.result_tb.Name = "result_tb";
            this.result_tb.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.result_tb.Size = new System.Drawing.Size(210, 103);
            this.result_tb.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 171);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "max:";
            // 
            // maxSendProperties
            // 
            this.maxSendProperties.HelpVisible = false;
            this.maxSendProperties.Location = new System.Drawing.Point(9, 187);
            this.maxSendProperties.Name = "maxSendProperties";
            this.maxSendProperties.Size = new System.Drawing.Size(201, 103);
            this.maxSendProperties.TabIndex = 6;
            this.maxSendProperties.ToolbarVisible = false;
            // 
            // runFunction_btn
            // 
            this.runFunction_btn.Location = new System.Drawing.Point(216, 40);
            this.runFunction_btn.Name = "runFunction_btn";
            this.runFunction_btn.Size = new System.Drawing.Size(140, 23);
            this.runFunction_btn.TabIndex = 4;
            this.runFunction_btn.Text = "Function()";
            this.runFunction_btn.UseVisualStyleBackColor = true;
            this.runFunction_btn.Click += new System.EventHandler(this.runFunction_btn_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(359, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Resultat:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(26, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "min:";
            // 
            // minSendProperties
            // 
            this.minSendProperties.HelpVisible = false;
            this.minSendProperties.Location = new System.Drawing.Point(9, 40);
            this.minSendProperties.Name = "minSendProperties";
            this.minSendProperties.Size = new System.Drawing.Size(201, 103);
            this.minSendProperties.TabIndex = 0;
            this.minSendProperties.ToolbarVisible = false;
            // 
            // DebugFunctionSweepControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.function_grpbx);
            this.Name = "DebugFunctionSweepControl";
            this.Size = new System.Drawing.Size(583, 296);
            this.function_grpbx.ResumeLayout(false);
            this.function_grpbx.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox function_grpbx;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// The min and max grids are bound in the constructor to the two emitted parameter objects.
        /// </summary>
        private System.Windows.Forms.PropertyGrid maxSendProperties;
        private System.Windows.Forms.Button runFunction_btn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PropertyGrid minSendProperties;
        private System.Windows.Forms.TextBox result_tb;
        private System.Windows.Forms.TextBox error_tb;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton sweep_rdio;
        private System.Windows.Forms.RadioButton minMax_rdio;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox inc_tb;
        /// <summary>
        /// Read-only; shows how many argument arrays the last click built.
        /// </summary>
        private System.Windows.Forms.TextBox testCnt_tb;
        private System.Windows.Forms.Label label6;

    }
}
