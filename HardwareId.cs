/*
 * Builds a hardware fingerprint by reading properties of WMI classes, joining them with
 * StringTable separators and hashing the text with MD5 into grouped upper-case hex. GetHardwareId
 * caches two results in static fields, one for version 9 and one for every other version, and both
 * are built by the same expression. Within that expression GetVideoId is evaluated before
 * GetNetworkId, and it can clear the shared useNetworkId flag, which leaves the network part
 * empty. Every WMI read goes through QueryFirstProperty, which yields an empty string when nothing
 * can be read.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Management;
using Part.Text;

/* this class is used for creating a hardwarekey or a systemkey */
public sealed class HardwareId
{
    public HardwareId()
    {
    }

    /// <summary>
    /// Only GetVideoId writes this flag, and only to false, so once it is cleared every later
    /// GetNetworkId call in the process contributes nothing.
    /// </summary>
    private static bool useNetworkId = true;

    /// <summary>
    /// Cache for every version other than 9; empty means not computed yet.
    /// </summary>
    private static string hardwareKey = string.Empty;

    private static string systemKey = string.Empty;

    /* retrieves the hardwarekey/systemkey */

    public static string GetHardwareId(int version)
    {
        // Version 9 fills and returns systemKey, and any other version uses hardwareKey. Each
        // cache is computed on the first call that finds it empty and is returned unchanged
        // afterwards, so a hardware change is not seen until the process restarts.
        if (version == 9)
        {
            if (string.IsNullOrEmpty(systemKey))
            {
                systemKey =
                    HashText(StringTable.Get(1194995865) + GetCpuId() + StringTable.Get(1194995851) + GetVideoId() + StringTable.Get(1194996091) + GetNetworkId());
            }

            return systemKey;
        }

        if (string.IsNullOrEmpty(hardwareKey))
        {
            hardwareKey = HashText(StringTable.Get(1194995865) + GetCpuId() + StringTable.Get(1194995851) + GetVideoId() + StringTable.Get(1194996091) + GetNetworkId());
        }

        return hardwareKey;
    }

    /* returns hexadecimal string description of an md5-code based on a string containing the hardwarekey/systemkey */

    private static string HashText(string text)
    {
        // ASCIIEncoding turns every non-ASCII character of the text into '?' before hashing, so
        // such characters all hash alike; the 16-byte MD5 digest then goes to ToHex.
        MD5CryptoServiceProvider m = new MD5CryptoServiceProvider();
        ASCIIEncoding ae = new ASCIIEncoding();
        byte[] byteArrayHash = ae.GetBytes(text);
        return ToHex(m.ComputeHash(byteArrayHash));
    }

    /* converts MD5-hash array to HEX-formatted string */

    private static string ToHex(byte[] hash)
    {
        // Builds the text two upper-case hex digits per byte, high nibble first.
        string retval = string.Empty;
        for (int i = 0; i < hash.Length; i++)
        {
            byte b = hash[i];
            // Splits the byte into nibbles. Example: b = 0xA7 gives a2 = 10, written as 'A'
            // because 10 - 10 + 0x41 is 'A', and a1 = 7, written as '7'.
            int a1 = b & 0x0F;
            int a2 = b >> 0x04 & 0x0F;

            if (a2 > 9)
            {
                retval += ((char) ((a2 - 0x0A) + 0x41)).ToString();
            }
            else
            {
                retval += a2.ToString();
            }

            if (a1 > 9)
            {
                retval += ((char) ((a1 - 0x0A) + 0x41)).ToString();
            }
            else
            {
                retval += a1.ToString();
            }

            // A separator follows every second byte except the last, so a 16-byte MD5 digest
            // becomes eight groups of four digits joined by seven separators.
            if (((i + 1) != hash.Length) && (((i + 1) % 2) == 0))
            {
                retval += StringTable.Get(1194996075);
            }
        }

        return retval;
    }

    // returns specified property from the first object whose filter property matches the expected value
    // wmimoniker can be every wmi section for example win32_processor
    private static string QueryProperty(string wmiClass, string property, string filterProperty)
    {
        string retval = string.Empty;
        ManagementClass mc = new ManagementClass(wmiClass);
        ManagementObjectCollection moc = mc.GetInstances();

        foreach (ManagementObject mo in moc)
        {
            if (mo[filterProperty].ToString() == StringTable.Get(1194996067) && retval == string.Empty)
            {
                try
                {
                    retval = mo[property].ToString();
                    break;
                }
                catch
                {
                }
            }
        }

        return retval;
    }

    // returns specified property from the first object
    // wmimoniker can be every wmi section for example win32_displayconfiguration
    private static string QueryFirstProperty(string wmiClass, string property)
    {
        // Walks the instances in order and returns the property of the first one whose read
        // succeeds. A read that throws, such as ToString on a null property value, is swallowed
        // and the next instance is tried. An empty string means no instance gave a value, and
        // callers treat it as a miss.
        ManagementClass mc = new ManagementClass(wmiClass);
        ManagementObjectCollection moc = mc.GetInstances();
        string retval = string.Empty;

        foreach (ManagementObject mo in moc)
        {
            if (retval == string.Empty)
            {
                try
                {
                    retval = mo[property].ToString();
                    break;
                }
                catch
                {
                }
            }
        }

        return retval;
    }

    /* attempts to retrieve the cpu id */

    private static string GetCpuId()
    {
        // Tries up to four properties of one WMI class in turn. A non-empty first or second
        // property is returned alone. Once both are empty, the result is the third property, or
        // the fourth if the third is empty, with the fifth property appended in either case.
        string value = QueryFirstProperty(StringTable.Get(1194996056), StringTable.Get(1194996034));

        if (value == string.Empty)
        {
            // fallback
            value = QueryFirstProperty(StringTable.Get(1194996056), StringTable.Get(1194996019));

            if (value == string.Empty)
            {
                // fallback
                value = QueryFirstProperty(StringTable.Get(1194996056), StringTable.Get(1194996001));

                if (value == string.Empty)
                {
                    // fallback
                    value = QueryFirstProperty(StringTable.Get(1194996056), StringTable.Get(1194995998));
                }

                value = value + QueryFirstProperty(StringTable.Get(1194996056), StringTable.Get(1194995971));
            }
        }

        return value;
    }

    /* attempts to retrieve the disk id */

    private static string GetDiskId()
    {
        return QueryFirstProperty(StringTable.Get(1194996215), StringTable.Get(1194995998)) + QueryFirstProperty(StringTable.Get(1194996215), StringTable.Get(1194996198));
    }

    /* attempts to retrieve the network id */

    private static string GetNetworkId()
    {
        if (useNetworkId == true)
        {
            // Two properties of the first instance of one WMI class are joined; when the flag is
            // off, the network part adds nothing to the fingerprint.
            return QueryFirstProperty(StringTable.Get(1194996171), StringTable.Get(1194996157)) + QueryFirstProperty(StringTable.Get(1194996171), StringTable.Get(1194996198));
        }

        return string.Empty;
    }

    /* attempts to retrieve the video id */

    private static string GetVideoId()
    {
        // If the first instance's property does not contain the StringTable substring, network
        // reading is switched off and two properties of that class are returned. If it does
        // contain it, the video part is empty and the network part stays on.
        if (QueryFirstProperty(StringTable.Get(1194996137), StringTable.Get(1194996198)).ToString().IndexOf(StringTable.Get(1194996115)) == -1)
        {
            // turn off network id retrieval
            useNetworkId = false;
            return QueryFirstProperty(StringTable.Get(1194996137), StringTable.Get(1194995998)) +
                   QueryFirstProperty(StringTable.Get(1194996137), StringTable.Get(1194996198));
        }

        return string.Empty;
    }

    /* attempts to retrieve ram id */

    private static string GetRamId()
    {
        return QueryFirstProperty(StringTable.Get(1194996107), StringTable.Get(1194987127)) + QueryFirstProperty(StringTable.Get(1194996107), StringTable.Get(1194996001));
    }

    /* attempts to retrieve bios id */

    private static string GetBiosId()
    {
        return QueryFirstProperty(StringTable.Get(1194987099), StringTable.Get(1194987059));
    }
}
