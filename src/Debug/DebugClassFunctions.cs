/*
 * Builds, for one target object, a pair of debug controls for each of its public methods: a
 * DebugFunctionControl and a DebugFunctionSweepControl. The constructor first creates one dynamic
 * assembly and module, and every control receives that module, so all their emitted types share
 * it. GetMethods returns public instance and static methods, inherited ones included, so methods
 * such as ToString are listed too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace Garviza.Debug {
    public class DebugClassFunctions {
        private object debugClass;
        private AssemblyName myAssemblyName;
        private AssemblyBuilder myAssembly;
        private ModuleBuilder myModule;
        private List<DebugFunctionControl> functions;
        private List<DebugFunctionSweepControl> sweepFunctions;

        public object DebugClass {
            get { return debugClass; }
            set { debugClass = value; }
        }

        public AssemblyName MyAssemblyName {
            get { return myAssemblyName; }
            set { myAssemblyName = value; }
        }

        public AssemblyBuilder MyAssembly {
            get { return myAssembly; }
            set { myAssembly = value; }
        }

        public ModuleBuilder MyModule {
            get { return myModule; }
            set { myModule = value; }
        }

        public List<DebugFunctionControl> Functions {
            get { return functions; }
            set { functions = value; }
        }

        public List<DebugFunctionSweepControl> SweepFunctions {
            get { return sweepFunctions; }
            set { sweepFunctions = value; }
        }

        public DebugClassFunctions(object debugClass) {
            this.debugClass = debugClass;
            this.functions = new List<DebugFunctionControl>();
            this.sweepFunctions = new List<DebugFunctionSweepControl>();
            MethodInfo[] methods = debugClass.GetType().GetMethods();
            this.myAssemblyName = new AssemblyName();
            this.myAssemblyName.Name = "assembly" + debugClass.ToString();
            // RunAndSave keeps the emitted types usable in this process; the assembly and module
            // names come from the target's ToString.
            this.myAssembly = Thread.GetDomain().DefineDynamicAssembly(myAssemblyName, AssemblyBuilderAccess.RunAndSave);
            this.myModule = myAssembly.DefineDynamicModule(myAssemblyName.Name);
            DebugFunctionControl functionControl;
            DebugFunctionSweepControl sweepControl;
            foreach (MethodInfo mi in methods) {
                // Only a DisableDebug mark on the returned method itself counts, because inherit
                // is false.
                if(!(Attribute.GetCustomAttribute(mi,typeof(DisableDebug),false) is DisableDebug)){
                    // This name test drops property accessors. It matches the text anywhere in the
                    // name, so any method whose name holds get_ or set_ is dropped as well.
                    if (!mi.Name.Contains("set_") && !mi.Name.Contains("get_")) {
                        functionControl = new DebugFunctionControl(debugClass, mi, this.myModule);
                        functions.Add(functionControl);
                        sweepControl = new DebugFunctionSweepControl(this.debugClass, mi, this.myModule);
                        this.sweepFunctions.Add(sweepControl);
                    }
                }
            }
        }
    }
}
