using System.Drawing;
using System.Drawing.Drawing2D;
using Alvovio.CCS.Common.Logging;
using Alvovio.Logging;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Alvovio.CCS.Common.UI
{
    /// <summary>
    /// Helper class for handling scaling of graphics
    /// </summary>
    public static class GraphicsHelper
    {
        /// <summary>
        /// Scales the given image
        /// </summary>
        /// <param name="sourceImage">The source image</param>
        /// <param name="scaleFactor">The amount to scale the image</param>
        /// <returns></returns>
        public static Image ScaleImage(Image sourceImage, float scaleFactor)
        {
            // Stays null if scaling throws, so callers must expect a null image on failure as well
            // as on success.
            Bitmap scaledImage = null;

            try
            {
                int sourceWidth = sourceImage.Width;
                int sourceHeight = sourceImage.Height;

                const int SourceX = 0;
                const int SourceY = 0;

                // The cast truncates toward zero, so a 10x10 source at 0.55 gives 5x5, not 6x6. A
                // factor small enough to reach 0 makes the Bitmap constructor throw, which is
                // logged and returns null.
                int destWidth = (int)(sourceWidth * scaleFactor);
                int destHeight = (int)(sourceHeight * scaleFactor);

                const int DestX = 0;
                const int DestY = 0;

                // Keeping the source pixel format and resolution keeps the output's DPI the same,
                // so only the pixel size changes.
                scaledImage = new Bitmap(destWidth, destHeight, sourceImage.PixelFormat);
                scaledImage.SetResolution(sourceImage.HorizontalResolution, sourceImage.VerticalResolution);

                using (var grPhoto = System.Drawing.Graphics.FromImage(scaledImage))
                {
                    grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    grPhoto.SmoothingMode = SmoothingMode.AntiAlias;

                    grPhoto.DrawImage(sourceImage,
                        new Rectangle(DestX, DestY, destWidth, destHeight),
                        new Rectangle(SourceX, SourceY, sourceWidth, sourceHeight),
                        GraphicsUnit.Pixel);
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed here. A null sourceImage also ends up here, because
                // reading Width throws before any other check.
                new LogHelper("GraphicsHelper").Summary.Error(e, "Failed to scale image");
                // A bitmap that could not be drawn is not returned as if scaling had succeeded.
                if (scaledImage != null)
                {
                    scaledImage.Dispose();
                    scaledImage = null;
                }
            }
            return scaledImage;
        }

        /// <summary>
        /// Overlays the given image on top of another image
        /// </summary>
        /// <param name="baseImage">The base image</param>
        /// <param name="overlay">The overlay image</param>
        /// <param name="position">The position of the overlay</param>
        /// <param name="overlayScaleFactor">The amount to scale the overlay</param>
        /// <returns></returns>
        public static Image OverlayImage(Image baseImage, Image overlay, Point position, float overlayScaleFactor)
        {
            // A null for either image returns null instead of throwing, unlike ScaleImage, which
            // logs.
            if (baseImage == null || overlay == null)
            {
                return null;
            }

            // This draws straight onto baseImage, so the caller's image is changed in place. The
            // returned value is that same instance, not a copy.
            using (var grPhoto = System.Drawing.Graphics.FromImage(baseImage))
            {
                grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
                grPhoto.SmoothingMode = SmoothingMode.AntiAlias;

                // Convert.ToInt32 rounds to nearest, even on ties, while ScaleImage truncates. A
                // 15-pixel overlay at 0.5 draws 8 pixels wide here, but would be 7 wide in
                // ScaleImage.
                grPhoto.DrawImage(overlay, position.X, position.Y, Convert.ToInt32(overlay.Width * overlayScaleFactor), Convert.ToInt32(overlay.Height * overlayScaleFactor));
            }

            return baseImage;
        }
    }

    /// <summary>
    /// Class to contain various useful UI helper functions
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// One logger shared by every UIHelper call in the process.
        /// </summary>
        private static LogHelper _Log = new LogHelper("UIHelper");
        public static LogHelper Log
        {
            get
            {
                return _Log;
            }
        }

        /// <summary>
        /// Converts the given value from bytes to something more readable (MB, GB, etc)
        /// </summary>
        /// <param name="bytes">The value in bytes</param>
        /// <returns>The string representation of the value</returns>
        public static string MemoryToString(double bytes)
        {
            // The map is sorted by threshold, so the loop ends on the largest threshold not above
            // bytes. For example, 1536 bytes picks 1024 and gives "1.5 KB".
            var dicSizeSuffixes = new System.Collections.Generic.SortedDictionary<double, string>();
            dicSizeSuffixes[1] = "B";
            dicSizeSuffixes[1024] = "KB";
            dicSizeSuffixes[1048576] = "MB";
            dicSizeSuffixes[1073741824] = "GB";
            // Values below 1, including negatives and 0, keep the divisor 1 and show "B", so 0
            // gives "0.0 B".
            var divisor = 1d;
            foreach (var key in dicSizeSuffixes.Keys)
            {
                if (bytes >= key)
                {
                    divisor = key;
                }
            }

            // N1 is culture-sensitive, so the decimal and group separators follow the current
            // culture. Anything 1 GB or above stays in GB, so 2 TB shows as "2,048.0 GB".
            return String.Format("{0:N1} {1}", bytes / divisor, dicSizeSuffixes[divisor]);
        }

        /// <summary>
        /// Converts the given value from MHz to something more readable (GHz, etc)
        /// </summary>
        /// <param name="speedInMHz">The value in MHz</param>
        /// <returns>The string representation of the value</returns>
        public static string CPUSpeedToString(uint speedInMHz)
        {
            // Same threshold scan as MemoryToString, but in base 1000: 2400 MHz gives "2.4 GHz"
            // and 0 MHz gives "0.0 MHz".
            var dicSizeSuffixes = new System.Collections.Generic.SortedDictionary<double, string>();
            dicSizeSuffixes[1] = "MHz";
            dicSizeSuffixes[1000] = "GHz";
            var divisor = 1d;
            foreach (var key in dicSizeSuffixes.Keys)
            {
                if (speedInMHz >= key)
                {
                    divisor = key;
                }
            }

            // The uint is promoted to double here, so the division is floating point and not
            // integer.
            return String.Format("{0:N1} {1}", speedInMHz / divisor, dicSizeSuffixes[divisor]);
        }

        /// <summary>
        /// Delegate to be used with the ExecuteOnControlThread method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public delegate T ExecuteOnControlThreadInvoker<T>();

        /// <summary>
        /// Method to help with executing a method on the proper UI thread
        /// </summary>
        /// <typeparam name="T">The type of method to invoke</typeparam>
        /// <param name="target">The object's thread to invoke the method on</param>
        /// <param name="invoker">The delegate to call on the thread</param>
        /// <returns>The result of the method that was called</returns>
        public static T ExecuteOnControlThread<T>(ISynchronizeInvoke target, ExecuteOnControlThreadInvoker<T> invoker)
        {
            T result;
            // Invoke is synchronous: the calling thread blocks until the UI thread runs the
            // delegate. If the UI thread is itself waiting on this caller, both stop for good.
            if (target.InvokeRequired)
            {
                using (new ScopeLogger(Log.Debug.Category))
                {
                    Log.Debug.Verbose("Reinvoking the method on the main UI thread");

                    // The target is not on the same thread, so reinvoke the method against the proper thread
                    result = (T)target.Invoke(invoker, new object[0]);
                }
            }
            else
            {
                // We can execute the method without any problems on this thread
                result = invoker();
            }

            // Exceptions thrown by the delegate reach the caller on both paths. A null target
            // throws before either path runs.
            return result;
        }

        /// <summary>
        /// Method to help with executing a method on the proper UI thread
        /// </summary>
        /// <param name="target">The object's thread to invoke the method on</param>
        /// <param name="invoker">The delegate to call on the thread</param>
        public static void ExecuteOnControlThread(ISynchronizeInvoke target, MethodInvoker invoker)
        {
            // Same marshalling rules as the generic overload, with no return value.
            if (target.InvokeRequired)
            {
                using (new ScopeLogger(Log.Debug.Category))
                {
                    Log.Debug.Verbose("Reinvoking the method on the main UI thread");

                    // The target is not on the same thread, so reinvoke the method against the proper thread
                    target.Invoke(invoker, new object[0]);
                }
            }
            else
            {
                // We can execute the method without any problems on this thread
                invoker();
            }
        }
    }

    /// <summary>
    /// Helper class for easily altering the cursor in your code. Just construct it in a using statement and the cursor will be set to a wait cursor. Once dispose is called, the cursor will be restored
    /// to the original state
    /// </summary>
    public class WaitCursor : IDisposable
    {
        /// <summary>
        /// This captures only the cursor current when the object is built. Nested WaitCursors must
        /// be disposed in reverse order, or a stale cursor is restored.
        /// </summary>
        private Cursor _OldCursor;

        /// <summary>
        /// Creates a WaitCursor with its default settings which will revert to the original cursor once Dispose is called 
        /// </summary>
        public WaitCursor()
        {
            // Cursor.Current belongs to the calling thread's message loop, so build and dispose
            // this on the UI thread.
            _OldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>
        /// Create a new WaitCursor with the specified cursor
        /// </summary>
        /// <param name="newCursor">The new cursor to use while the WaitCursor object is active</param>
        public WaitCursor(Cursor newCursor)
        {
            _OldCursor = Cursor.Current;
            Cursor.Current = newCursor;
        }

        #region IDisposable Members

        /// <summary>
        /// Restore the cursor back to its original state
        /// </summary>
        public void Dispose()
        {
            // Ignore thread safety issues - this is just to allow us to turn the cursor back to the original
            Cursor.Current = _OldCursor;
        }

        #endregion IDisposable Members
    }
}
