/*
 * Identifiers for the standard filters, numbered 0 to 64 in order, covering card numbers, date and
 * time formats, domains, internet and personal identifier patterns, phone numbers, image
 * categories and attachment file types. Each value is set explicitly, so a stored number stays
 * tied to its name even if members are reordered.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum StandardFilters
    {
        CREDITCARDNUMBER = 0,
        CREDITCARDSTANDARDS = 1,
        MASTERCARD = 2,
        VISA = 3,
        DATEANDTIMES =4,
        /// <summary>
        /// The leading underscore is needed because a C# identifier cannot start with a digit.
        /// </summary>
        _24HOURSFORMATWITHSECONDS = 5,
        DATEBASEDONMONTH = 6,
        DATEINDD_MM_YY = 7,
        DATESWITHSPACESSLASHESHYPEN = 8,
        FULLNAMEOFMONTH = 9,
        TIMEINHH_MMFORMAT = 10,
        DELETED = 11,
        DOMAINNAME = 12,
        DOTCOM = 13,
        DOTEDU = 14,
        DOTGOV = 15,
        DOTINFO = 16,
        DOTMUSEUM = 17,
        DOTNET = 18,
        DOTORG = 19,
        OTHERSDOMAINS = 20,
        EMAILS = 21,
        OTHERPATTERNS = 22,
        INTERNETPATTERNS = 23,
        MAC = 24,
        URL = 25,
        OTHERS = 26,
        MICROSOFTPRODUCTKEYS = 27,
        TCPIPADDRESS = 28,
        PERSONALIDENTIFIERS = 29,
        AMEXNUMBER = 30,
        BANKSORTCODE = 31,
        DINERCLUBCARD = 32,
        DISCOVERCARD = 33,
        NATIONALINSURANCENUMBER = 34,
        SSN = 35,
        VEHICLEINDENTIFICATIONNUMBER = 36,
        PHONENUMBER= 37,
        UK = 38,
        US = 39,
        SUSPECTEDIMAGES = 40,
        DRUGS = 41,
        EXTREMEISM = 42,
        GORE = 43,
        PORN = 44,
        SWIM = 45,
        WEAPONS = 46,
        MARKEDASPRIVILEGE = 47,
        BOOKMARK = 48,
        MICROSOFTOFFICE = 49,
        WORD = 50,
        EXCEL = 51,
        POWERPOINT = 52,
        ACCESS = 53,
        SUSPECTEDATTACHMENTS = 54,
        EXTREMISM = 55,
        IMAGES = 56,
        COMPRESSED = 57,
        PDF = 58,
        XML = 59,
        TEXTDOCUMENTS = 60,
        EXECUTABLES = 61,
        VIDEO =62,
        AUDIO = 63,
        /// <summary>
        /// OTHER at 64 is the highest value, so the next new filter would take 65.
        /// </summary>
        OTHER =64

    }
}
