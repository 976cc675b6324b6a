/*
 * Formats a byte count as text in the unit named by settings.Unit(), picking KB, MB or GB by size
 * when that unit is "Auto".
 */
using System.Drawing.Imaging;
using System.Windows.Forms;

using GalleBex;

namespace bzv
{
	public class FormatingServices
	{
		public FormatingServices()
		{
		}

		// have to be ulong because more than 2 GB
		public static string SizeToDisplay(Settings settings, ulong size)
		{
            // Unknown unit names fall through to the default and print the raw byte count with no
            // suffix.
            switch (settings.Unit())
            {
                case "Auto":
                    // Auto example: 1536 gives 1.5 KB and 5242880 gives 5.00 MB; counts under 1024
                    // come back as a bare number with no unit.
                    if (size < 1024)
                        return size.ToString();
                    else
                    {
                        double sd = (double)size / 1024;
                        if (sd < 1024)
                        {
                            // The number is formatted in the current culture, so the decimal
                            // separator follows it.
                            return sd.ToString("f1") + " KB";
                        }
                        else
                        {
                            sd = sd / 1024;
                            if (sd < 1024)
                                return sd.ToString("f2") + " MB";
                            else
                            {
                                // 1024 MB and above are shown in GB, the largest unit.
                                double sdd = sd / 1024;
                                return sdd.ToString("f2") + " GB";
                            }
                        }
                    }

                case "Bytes":
                    return size.ToString();

                case "KBytes":
                    {
                        double sd = (double)size / 1024;
                        return sd.ToString("f1") + " KB";
                    }

                case "MBytes":
                    {
                        double sd = (double)size / 1024;
                        sd = sd / 1024;
                        return sd.ToString("f2") + " MB";
                    }

                default:
                    return size.ToString();
            }
		}
	}
}
