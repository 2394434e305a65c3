/*
 * Calls the native Proj4 exports pj_init and pj_transform without static P/Invoke signatures. The
 * static constructor resolves the DLL path once, and LoadProj4Library loads the DLL on first use
 * and caches the module handle. Init and Transform each look up their export by name, marshal
 * their arguments into unmanaged memory or pinned arrays, and hand them to Invoke. Invoke emits a
 * one-off dynamic method that calls the function pointer with the cdecl convention.
 * LoadProj4Library must run before Init or Transform, because their lookups use the cached handle.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace DalreNia.CalteTo.Core
{
    internal static class Proj4Wrapper
    {
        // Methods
        static Proj4Wrapper()
        {
            wrapperAssemblyPath = GetProj4Assembly();
            wrapperAssemblyPtr = IntPtr.Zero;
        }

        public static void LoadProj4Library()
        {
            // Loading happens only while the cached handle is zero, so repeated calls reuse the
            // first handle.
            if (wrapperAssemblyPtr == IntPtr.Zero)
            {
                wrapperAssemblyPtr = NativeMethods.LoadLibrary(wrapperAssemblyPath);
            }
        }

        public static IntPtr Init(string argsv)
        {
            IntPtr pProcA = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "pj_init");
            IntPtr ret = new IntPtr();
            object[] objStrArray = new object[2];
            // The projection string becomes an argc/argv pair: "+proj=longlat +datum=WGS84" splits
            // into two tokens, so argc is 2 and argv points to two ANSI strings. A null, empty or
            // separator-only string skips the native call, and the method returns IntPtr.Zero.
            string[] sparms = GetParameters(argsv);
            if ((sparms != null) && (0 < sparms.Length))
            {
                objStrArray[0] = sparms.Length;
                IntPtr[] ptrArr = new IntPtr[sparms.Length];
                for (int i = 0; i < sparms.Length; i++)
                {
                    IntPtr ptr3 = Marshal.StringToHGlobalAnsi(sparms[i]);
                    ptrArr[i] = ptr3;
                }
                // The pointer array is pinned so its address stays fixed while native code reads
                // it. The handle is released in finally even if the call throws.
                GCHandle ptrArrHandle = GCHandle.Alloc(ptrArr, GCHandleType.Pinned);
                try
                {
                    IntPtr ptr4 = Marshal.UnsafeAddrOfPinnedArrayElement(ptrArr, 0);
                    objStrArray[1] = ptr4;
                    Type[] typeArray = new Type[] { typeof(int), typeof(IntPtr) };
                    ModePass[] pmArray = new ModePass[] { ModePass.ByValue, ModePass.ByValue };
                    Type returnType = typeof(IntPtr);
                    object obj2 = Invoke(objStrArray, typeArray, pmArray, returnType, pProcA);
                    ret = (IntPtr)obj2;
                }
                finally
                {
                    ptrArrHandle.Free();
                }
            }
            return ret;
        }

        private static string[] GetParameters(string projectionParameter)
        {
            if (string.IsNullOrEmpty(projectionParameter))
            {
                return null;
            }
            // Both '+' and space act as separators and empty entries are dropped, so the leading
            // '+' of each term disappears.
            string[] strArray = projectionParameter.Split(new string[] { "+", " " }, StringSplitOptions.RemoveEmptyEntries);
            return strArray;
        }

        public static object Invoke(object[] objArray, Type[] typeArray, ModePass[] modePassArray, Type returnType, IntPtr farProc)
        {
            // Only the counts of arguments and pass modes are checked. typeArray must also match
            // objArray in length and order, because it defines both the dynamic method's
            // parameters and the calli signature.
            if (objArray.Length != modePassArray.Length)
            {
                throw new Exception("Parameters' count is not equal with pass modes' count");
            }
            System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName();
            assemblyName.Name = "InvokeFun";
            // Every call defines a fresh run-only dynamic assembly holding one global static
            // method, so nothing is reused between calls.
            System.Reflection.Emit.AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, System.Reflection.Emit.AssemblyBuilderAccess.Run);
            System.Reflection.Emit.ModuleBuilder builder2 = builder.DefineDynamicModule("InvokeDll");
            System.Reflection.Emit.MethodBuilder builder3 = builder2.DefineGlobalMethod("InvokeFunc", System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.Static, returnType, typeArray);
            System.Reflection.Emit.ILGenerator iLGenerator = builder3.GetILGenerator();
            for (int i = 0; i < objArray.Length; i++)
            {
                switch (modePassArray[i])
                {
                    case ModePass.ByValue:
                        iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarg, i);
                        break;

                    case ModePass.ByRef:
                        iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarga, i);
                        break;
                }
            }
            // The target address is written into the IL as a constant of pointer width. calli then
            // invokes it with cdecl and the same parameter types.
            if (IntPtr.Size == 4)
            {
                iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, farProc.ToInt32());
            }
            else if (IntPtr.Size == 8)
            {
                iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldc_I8, farProc.ToInt64());
            }
            iLGenerator.EmitCalli(System.Reflection.Emit.OpCodes.Calli, CallingConvention.Cdecl, returnType, typeArray);
            iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ret);
            // Global functions must be created before GetMethod can find InvokeFunc. Reflection
            // then runs it with objArray, and the native result comes back boxed.
            builder2.CreateGlobalFunctions();
            System.Reflection.MethodInfo method = builder2.GetMethod("InvokeFunc");
            return method.Invoke(null, objArray);
        }

        public static int Transform(IntPtr srcProjPtr, IntPtr dstProjPtr, int point_count, int point_offset, double[] xArray, double[] yArray, double[] zArray)
        {
            IntPtr pProcA = NativeMethods.GetProcAddress(wrapperAssemblyPtr, "pj_transform");
            object[] objArray = new object[7];
            objArray[0] = srcProjPtr;
            objArray[1] = dstProjPtr;
            objArray[2] = point_count;
            objArray[3] = point_offset;
            // Default handles report IsAllocated as false, so if an Alloc throws, the finally
            // block frees only the arrays already pinned.
            GCHandle xHandle = new GCHandle();
            GCHandle yHandle = new GCHandle();
            GCHandle zHandle = new GCHandle();
            try
            {
                // All three coordinate arrays stay pinned until the native call returns, because
                // pj_transform reads and updates them in place through raw pointers.
                xHandle = GCHandle.Alloc(xArray, GCHandleType.Pinned);
                yHandle = GCHandle.Alloc(yArray, GCHandleType.Pinned);
                zHandle = GCHandle.Alloc(zArray, GCHandleType.Pinned);
                IntPtr ptr = Marshal.UnsafeAddrOfPinnedArrayElement(xArray, 0);
                objArray[4] = ptr;
                IntPtr ptr2 = Marshal.UnsafeAddrOfPinnedArrayElement(yArray, 0);
                objArray[5] = ptr2;
                IntPtr ptr3 = Marshal.UnsafeAddrOfPinnedArrayElement(zArray, 0);
                objArray[6] = ptr3;
                Type[] typeArray = new Type[] { typeof(IntPtr), typeof(IntPtr), typeof(int), typeof(int), typeof(IntPtr), typeof(IntPtr), typeof(IntPtr) };
                ModePass[] pmArray = new ModePass[] { ModePass.ByValue, ModePass.ByValue, ModePass.ByValue, ModePass.ByValue, ModePass.ByValue, ModePass.ByValue, ModePass.ByValue };
                Type returnType = typeof(int);
                object obj2 = Invoke(objArray, typeArray, pmArray, returnType, pProcA);
                return (int)obj2;
            }
            finally
            {
                if (xHandle.IsAllocated)
                {
                    xHandle.Free();
                }
                if (yHandle.IsAllocated)
                {
                    yHandle.Free();
                }
                if (zHandle.IsAllocated)
                {
                    zHandle.Free();
                }
            }
        }

        private static string GetProj4Assembly()
        {
            return NativeMethods.GetDllPath("Proj4");
        }

        // Fields
        private static readonly string wrapperAssemblyPath;
        /// <summary>
        /// Holds the module handle from LoadLibrary. It stays zero until LoadProj4Library runs, and
        /// Init and Transform pass it to GetProcAddress to find their exports.
        /// </summary>
        private static IntPtr wrapperAssemblyPtr;
    }
}
