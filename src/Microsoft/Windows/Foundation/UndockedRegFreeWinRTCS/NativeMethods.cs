/*
 * Declares one native entry point into the Windows App Runtime library, whose name says it makes
 * sure that runtime is loaded.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Composition.Interactions;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI;
using System.Buffers;
using System.Text.Json;
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS {
    internal static class NativeMethods {
        /// <summary>
        /// ExactSpelling stops the marshaller from also probing A- or W-suffixed names, so the
        /// export must carry exactly this name; the int result comes back unchanged for the caller
        /// to interpret.
        /// </summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode, ExactSpelling=true)]internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
