/*
 * Turns an image or icon file into a 16x16 picture for a Visual Studio command bar button.
 * SetControlPicture loads the file with GetImageFromAnyFormat, which asks the Windows shell for
 * the icon of .exe and .ico files and reads other formats with Image.FromFile. PrepareImage then
 * redraws the image on a 16x16 canvas, replacing its guessed background with the menu color, and
 * CreatePictureDisp converts that bitmap for the button.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace RapidTest.Addin.AddinGui
{
	class IconUtils
	{
		private static Color VS_MENUCOLOR = Color.FromArgb(236, 233, 216);

		/// <summary>
		/// Sequential layout with inline arrays of 256 and 80 chars lets Marshal.SizeOf give the
		/// struct size that GetIconFromFile passes as cbFileInfo.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public int dwAttributes;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			public char[] szDisplayName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
			public char[] szTypeName;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SHGetFileInfo(string pszPath,
												   int dwFileAttributes,
												   ref SHFILEINFO psfi,
												   int cbFileInfo,
												   int uFlags);

		public static void SetControlPicture(Microsoft.VisualStudio.CommandBars.CommandBarButton button, string fileName)
		{
			// A missing file leaves the button's picture as it was.
			if (!File.Exists(fileName))
				return;

			using (Image img = GetImageFromAnyFormat(fileName))
			using (Bitmap vsImage = PrepareImage(img, VS_MENUCOLOR))
			{
				button.Picture = CreatePictureDisp(vsImage);
			}
		}

		/// <summary>
		/// Returns the color of the first matching corner pair, checking top-left with top-right,
		/// then top-right with bottom-left, then bottom-left with bottom-right, and otherwise
		/// returns bottom-right. So if only the top-right and bottom-left corners agree, their
		/// color wins.
		/// </summary>
		private static Color guessTransparentColor(Bitmap bitmap)
		{
			Color c1 = bitmap.GetPixel(0, 0);
			Color c2 = bitmap.GetPixel(bitmap.Width - 1, 0);
			Color c3 = bitmap.GetPixel(0, bitmap.Height - 1);
			Color c4 = bitmap.GetPixel(bitmap.Width - 1, bitmap.Height - 1);

			if (c1 == c2)
			{
				return c1;
			}
			else if (c2 == c3)
			{
				return c2;
			}
			else if (c3 == c4)
			{
				return c3;
			}
			else
				return c4;
		}

		protected static Bitmap PrepareImage
			(Image image, Color transparentColor)
		{
			Bitmap bitmap = new Bitmap(image);
			Bitmap output = new Bitmap(16, 16,
									   PixelFormat.Format24bppRgb);
			// Alpha is forced to 255 here and on each pixel below because Color equality includes
			// alpha.
			Color guessedColor = Color.FromArgb(255, guessTransparentColor(bitmap));
			for (int x = 0; x < output.Width; x++)
			{
				for (int y = 0; y < output.Height; y++)
				{
					Color currColor = guessedColor;
					// A smaller source is padded with the background color, so a 10x10 image gets
					// menu-colored rows and columns 10 to 15. A larger image is cropped to its
					// top-left 16x16.
					if (x < bitmap.Width && y < bitmap.Height)
					{
						currColor = bitmap.GetPixel(x, y);
					}

					currColor = Color.FromArgb(255, currColor);

					if (currColor != guessedColor)
					{
						output.SetPixel(x, y, currColor);
					}
					else if (transparentColor != guessedColor && currColor == transparentColor)
					{
						if (currColor.R > 0)
						{
							output.SetPixel(x, y,
								Color.FromArgb(currColor.R - 1,
											   currColor.G,
											   currColor.B));
						}
						else
						{
							output.SetPixel(x, y,
								Color.FromArgb(currColor.R + 1,
											   currColor.G,
											   currColor.B));
						}
					}
					else
					{
						output.SetPixel(x, y, transparentColor);
					}
				}
			}
			bitmap.Dispose();
			return output;
		}


		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		protected static Icon GetIconFromFile(string path)
		{
			SHFILEINFO shinfo = new SHFILEINFO();
			SHGetFileInfo(path,
						  0x80,
						  ref shinfo,
						  Marshal.SizeOf(shinfo),
						  0x100 | 0x10 | 0x1);
			// The icon is cloned first because the next line destroys the handle the shell
			// returned.
			Icon icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
			DestroyIcon(shinfo.hIcon);
			return icon;
		}

		protected static Image GetImageFromAnyFormat(string path)
		{
			string extension = path.ToLower();
			if (extension.EndsWith(".exe") || extension.EndsWith(".ico"))
			{
				return GetIconFromFile(path).ToBitmap();
			}
			else
				return Image.FromFile(path, true);
		}

		[DllImport("oleaut32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern int OleLoadPictureFile
			(object fileName, [MarshalAs(UnmanagedType.IDispatch)]
		 ref object iPictureDisp);


		protected static stdole.StdPicture CreatePictureDisp(Image image)
		{

			return (stdole.StdPicture)ImageConverter.GetIPictureDispFromImage(image);
		}
	}
}
