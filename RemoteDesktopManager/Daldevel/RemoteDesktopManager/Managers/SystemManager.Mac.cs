using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AppKit;
using CoreFoundation;
using Daldevel.RemoteDesktopManager.Business;
using Foundation;
using ObjCRuntime;


namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SystemManager
    {
        /// <summary>
        /// In these fields, null means not read yet. An empty string means the attribute is absent,
        /// and it is cached as well.
        /// </summary>
        private static string assemblyCompany;
        private static string assemblyCopyright;
        private static string assemblyProduct;
        private static string assemblyVersion;
        private static Process process;
        
        public static bool AllowInternetAccess
        {
            // True only when the no-internet option is off and the network is connected.
            get { return !OptionManager.Options.NoInternetConnection && NetworkHelper.IsInternetConnected; }
        }

        public static string AssemblyCompany
        {
            get
            {
                if (assemblyCompany == null)
                {
                    // Reflection runs only while the field is null. An assembly without the
                    // attribute caches an empty string, so the lookup is not repeated.
                    var attribList = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

                    if (attribList.Length == 0)
                    {
                        assemblyCompany = string.Empty;
                    }
                    else
                    {
                        assemblyCompany = ((AssemblyCompanyAttribute)attribList[0]).Company;
                    }                    
                }

                return assemblyCompany;
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                if (assemblyCopyright == null)
                {
                    var attribList = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                    if (attribList.Length == 0)
                    {
                        assemblyCopyright = string.Empty;
                    }
                    else
                    {
                        assemblyCopyright = ((AssemblyCopyrightAttribute)attribList[0]).Copyright;
                    }
                }

                return assemblyCopyright;
            }
        }

        public static string AssemblyProduct
        {
            get
            {
                if (assemblyProduct == null)
                {
                    var attribList = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                    if (attribList.Length == 0)
                    {
                        assemblyProduct = string.Empty;
                    }
                    else
                    {
                        assemblyProduct = ((AssemblyProductAttribute)attribList[0]).Product;
                    }
                }

                return assemblyProduct;
            }
        }

        public static string AssemblyVersion
        {
            get
            {
                if (assemblyVersion == null)
                {
                    // The version comes from the bundle's CFBundleVersion, not from an assembly
                    // attribute.
                    assemblyVersion = GetAssemblyVersionString();
                }

                return assemblyVersion;
            }
        }

        /// <summary>
        /// Managed heap bytes divided by 1048576 and truncated to whole MiB. For example, 157286400
        /// bytes gives 150 and 1048575 gives 0. Passing false means no collection is forced first.
        /// </summary>
        public static int CurrentMemoryUsage { get { return (int)(GC.GetTotalMemory(false) / 1048576); } }

        public static string DotNetRunTime
        {
            // Returns only the name of the folder that holds the core library.
            get { return System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(typeof(object).Assembly.Location)); }
        }

        public static bool IsDevelopmentComputer
        {
            get
            {
                // An explicit True or False override wins. Only Auto falls back to a
                // case-insensitive search for the marker text in the machine name.
                if (OptionManager.IsDevelopmentComputerOverride != OptionManager.IsDevelopmentComputerOverrideValue.Auto)
                {
                    return OptionManager.IsDevelopmentComputerOverride == OptionManager.IsDevelopmentComputerOverrideValue.True;
                }

                return Environment.MachineName.IndexOf("DALDEVEL", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public static Process Process
        {
            get
            {
                if (process == null)
                {
                    // Created on first access. Later reads return that same Process object.
                    process = Process.GetCurrentProcess();
                }

                return process;
            }
        }

        public static string RunningArchitectureBit
        {
            // Empty rather than "32-bit" when running as x86.
            get { return !Daldevel.Utils.SystemUtils.RunningInX86 ? "64-bit" : string.Empty; }
        }

        private const string SYSCTL_CPU_KEY = "machdep.cpu.brand_string";
        private const string SYSCTL_MEMORY_KEY = "hw.memsize";
        private const string SYSCTL_MODEL_KEY = "hw.model";

        public static string DeviceCPU
        {
            get { return GetSystemPropertyStringValue(SYSCTL_CPU_KEY); }
        }

        /// <summary>
        /// Goes through all IOPCIDevice services and yields each entry's "model" property when it
        /// is CFData, decoded as UTF-8. Entries without one are skipped. The iterator is lazy, and
        /// entry and iterator releases run only as enumeration goes on, so callers must enumerate
        /// to the end. DeviceGPUs does this with ToArray.
        /// </summary>
        private static IEnumerable<string> GetGPUs()
        {
            var matching = IOServiceMatching("IOPCIDevice");
            IntPtr iter;

            // A nonzero return means the lookup failed, and the sequence is empty.
            // IOServiceGetMatchingServices takes over the matching dictionary, so it is not
            // released here.
            if (IOServiceGetMatchingServices(IntPtr.Zero, matching, out iter) != 0)
            {
                yield break;
            }

            IntPtr gpuEntry;

            while ((gpuEntry = IOIteratorNext(iter)) != IntPtr.Zero)
            {
                // If the property read fails, this entry is released and skipped. The loop goes on
                // with the next entry.
                if (IORegistryEntryCreateCFProperties(gpuEntry, out IntPtr dictionary, IntPtr.Zero, IntPtr.Zero) != 0)
                {
                    IOObjectRelease(gpuEntry);
                    continue;
                }

                var pointer = IntPtr.Zero;

                using (var key = new CoreFoundation.CFString("model"))
                {
                    // CFDictionaryGetValue does not hand over ownership, so pointer is not
                    // released. It stays valid only while dictionary is alive, which is why the
                    // string is made before CFRelease.
                    pointer = CFDictionaryGetValue(dictionary, key.Handle);
                }

                if (pointer != IntPtr.Zero &&
                    CFGetTypeID(pointer) == CFDataGetTypeID())
                {
                    yield return new NSString((NSData)Runtime.GetNSObject(pointer), NSStringEncoding.UTF8);
                }

                // Runs when enumeration resumes after the yield. It frees the copied dictionary
                // and the entry for each device.
                CFRelease(dictionary);
                IOObjectRelease(gpuEntry);
            }

            IOObjectRelease(iter);
        }

        public static string[] DeviceGPUs
        {
            get { return GetGPUs().ToArray(); }
        }

        public static string DeviceMemory
        {
            // hw.memsize is the installed memory in bytes, formatted as text here.
            get { return FormatManager.FormatByteToString(GetSystemPropertyLongValue(SYSCTL_MEMORY_KEY), false, false); }
        }

        public static string DeviceModel
        {
            get { return GetSystemPropertyStringValue(SYSCTL_MODEL_KEY); }
        }

        // CPU_TYPE_ARM64
        public static bool IsARM64Architecture => NSRunningApplication.CurrentApplication.ExecutableArchitecture == 16777228L;

        #region P/Invoke

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataGetTypeID")]
        private static extern int CFDataGetTypeID();

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryGetValue")]
        private static extern IntPtr CFDictionaryGetValue(IntPtr dictionary, IntPtr key);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFGetTypeID")]
        private static extern int CFGetTypeID(IntPtr cf);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        private static extern void CFRelease(IntPtr cf);

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "sysctlbyname")]
        private static extern int GetSystemProperty([MarshalAs(UnmanagedType.LPStr)] string property, IntPtr output, IntPtr oldLen, IntPtr newp, uint newlen);
        
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOIteratorNext")]
        private static extern IntPtr IOIteratorNext(IntPtr iterator);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRelease")]
        private static extern int IOObjectRelease(IntPtr obj);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IORegistryEntryCreateCFProperties")]
        private static extern int IORegistryEntryCreateCFProperties(IntPtr entry, out IntPtr properties, IntPtr allocator, IntPtr options);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceGetMatchingServices")]
        private static extern int IOServiceGetMatchingServices(IntPtr masterPort, IntPtr matching, out IntPtr iterator);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceMatching")]
        private static extern IntPtr IOServiceMatching(string name);

        #endregion

        /// <summary>
        /// Two sysctl calls: the first, with a null buffer, writes the needed length into size, a
        /// size_t; the second fills a buffer of that length. Both buffers are freed here.
        /// </summary>
        private static string GetSystemPropertyStringValue(string property)
        {
            // A pointer-sized buffer receives the size_t length from the first call, which passes
            // a null output buffer.
            var size = Marshal.AllocHGlobal(IntPtr.Size);
            GetSystemProperty(property, IntPtr.Zero, size, IntPtr.Zero, 0);
            var value = Marshal.AllocHGlobal(Marshal.ReadIntPtr(size));
            GetSystemProperty(property, value, size, IntPtr.Zero, 0);

            // Reads the ANSI text up to its terminating NUL.
            var result = Marshal.PtrToStringAnsi(value);
            Marshal.FreeHGlobal(value);
            Marshal.FreeHGlobal(size);
            return result;
        }

        /// <summary>
        /// Same two-call pattern, but the bytes are copied into a managed array and read as a
        /// 64-bit integer. The property must return at least 8 bytes.
        /// </summary>
        private static long GetSystemPropertyLongValue(string property)
        {
            var size = Marshal.AllocHGlobal(IntPtr.Size);
            GetSystemProperty(property, IntPtr.Zero, size, IntPtr.Zero, 0);
            var length = (int)Marshal.ReadIntPtr(size);
            var pointer = Marshal.AllocHGlobal(length);
            GetSystemProperty(property, pointer, size, IntPtr.Zero, 0);
            var buffer = new byte[length];
            Marshal.Copy(pointer, buffer, 0, length);
            Marshal.FreeHGlobal(pointer);
            Marshal.FreeHGlobal(size);

            // Reads the first 8 bytes in the machine's byte order.
            return BitConverter.ToInt64(buffer, 0);
        }

        private static string GetAssemblyVersionString()
        {
            return NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion").ToString();
        }


    }
}
