/*
 * Small independent static helpers that turn icons and GDI+ bitmaps into WPF image sources, clamp
 * numbers into the byte range, wrap input devices as list items, strip file names and shorten
 * dictionary access. A JSON converter writes any value as its ToString text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ODIF.Extensions
{
    public static class Extensions
    {
        public static ImageSource ToImageSource(this Icon icon)
        {
            // The Icon copy constructor picks the image in the icon closest to 64×64, so the
            // handle passed on is for that size whatever sizes the source holds.
            using (Icon i = new Icon(icon, new System.Drawing.Size(64, 64)))
                return Imaging.CreateBitmapSourceFromHIcon(
                    i.Handle,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
        }
        public static ImageSource ToImageSource(this System.Drawing.Bitmap bitmap)
        {
            var bitmapImage = new BitmapImage();

            using (var memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);

                // Rewinding is required because Save leaves the position at the end, where the
                // decoder would find no data.
                memoryStream.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad decodes everything during EndInit, which lets the stream be disposed when
                // the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
            }

            // Freezing makes the image read-only and usable from threads other than the one that
            // built it.
            bitmapImage.Freeze();
            return bitmapImage;
        }
        public static byte ToSafeByte(this int value)
        {
            // Clamps to 0..255; for example, -5 becomes 0 and 300 becomes 255.
            value = value < 0 ? 0 : value > 255 ? 255 : value;
            return (byte)value;
        }
        public static byte ToSafeByte(this float value)
        {
            // Rounds to the nearest integer with ties to even before clamping, so 254.6 gives 255
            // and 2.5 gives 2.
            return ((int)Math.Round(value)).ToSafeByte();
        }
        public static byte ToSafeByte(this double value)
        {
            return ((int)Math.Round(value)).ToSafeByte();
        }
        public static ListBoxItem ToListItem(this InputDevice iDevice)
        {
            return new ListBoxItem()
            {
                DataContext = iDevice,
                Tag = iDevice,
                Content = iDevice.ToString()
            };
        }
        public static int
            OrderOnType(System.Type item)
        {
            // Returns 4 for every type; the argument is not read.
            return 4;
        }
        public static String toSafeFileName(this string fileName) 
        {
            // Spaces are added to the invalid set, so "my file?.txt" becomes "myfile.txt". The
            // characters are escaped to build one regex character class.
            string invalid = new string(System.IO.Path.GetInvalidFileNameChars()) + " ";
            Regex re = new Regex(String.Format("[{0}]",
                Regex.Escape(invalid)));
            fileName = re.Replace(fileName, "");
            return fileName;
        }
        public static Boolean AddUnique<TKey, TValue>(this Dictionary<TKey, TValue> dict,
                                               dynamic key, dynamic value)
        {
            // An existing key keeps its value and the call returns false. Key and value are
            // dynamic, so a wrong type fails at run time rather than at compile time.
            if (dict.ContainsKey(key))
                return false;

            dict.Add(key, value);
            return true;
        }
        public static U GetOrDefault<T, U>(this Dictionary<T, U> dic, T key)
        {
            if (dic.ContainsKey(key))
                return dic[key];
            return default(U);
        }
        public static dynamic GetOrNull<T, U>(this Dictionary<T, U> dic, T key)
        {
            // Unlike GetOrDefault, a null key returns null before reaching ContainsKey, and a
            // missing key yields null even when the value type is numeric.
            if (key == null)
                return null;
            if (dic.ContainsKey(key))
                return dic[key];
            return null;
        }
        public static void RemoveByValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue someValue)
        {
            List<TKey> keysToDelete = new List<TKey>();
            // Keys are collected first and removed afterwards because changing a Dictionary while
            // enumerating it throws. Every key holding an equal value is removed.
            foreach (KeyValuePair<TKey, TValue> item in dictionary)
            {
                if (item.Value.Equals(someValue))
                    keysToDelete.Add(item.Key);
            }

            foreach (TKey key in keysToDelete)
                dictionary.Remove(key);
        }
    }
}

namespace ODIF.Extensions
{
    /// <summary>
    /// Writes a value as its ToString text.
    /// </summary>
    public class toString : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts any type, so the converter applies wherever it is attached.
            return true;
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Returns the raw token value, such as a string or long, without converting it to
            // objectType.
            return reader.Value;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }
    }
}
