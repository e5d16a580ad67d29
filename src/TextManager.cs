using System.Collections.Generic;
using System.IO;
using Mono.Csv;
using UnityEngine;

/* ===========================================================================================
 * CLASS : TextManager
 * ===========================================================================================
 * DESCRIPTION : This class is used to retrieve texts by id.
 *
 * This class prepares a dictionary containing localised strings obtained from a localization file in csv format.
 * It can then be used to retrieve localised value by Id request.
 *
 * NOTES : The Id request must be the same word as the check id.
==============================================================================================
*/

public static class TextManager
{

#region Constants


    private const string LocalizationFileLocation = "Localization/Localization";
    private const string RootFolder = "Localization/";
    private const string DefaultLanguage = "English";

#endregion Constants

#region Variables

    private static bool mInitialized;
    
    private static Dictionary<string, string> mActiveDictionary;

    private static bool isDebugModeEnabled
    {
        get { return Debug.isDebugBuild; }
    }

#endregion Variables

#region Initialization

    /*DESCRIPTION : Initialize class using system language.*/

    public static void Initialize()
    {
        // Simplified and Traditional Chinese both collapse to Chinese, so the sheet needs a single
        // Chinese column whose header reads exactly "Chinese".
        var lang = Application.systemLanguage;

        if (lang == SystemLanguage.ChineseSimplified ||
            lang == SystemLanguage.ChineseTraditional)
        {
            lang = SystemLanguage.Chinese;
        }

        // The enum name, e.g. "English" or "French", is matched exactly against the header cells
        // in the first row of the sheet.
        var systemLanguage = lang.ToString();
        mActiveDictionary = LoadDictionary(systemLanguage);
    }

#endregion Initialization

#region DictionaryLoading

    /*PARAMETERS :
     * - iLanguage (string) : Language to use for translation.
     * 
     * DESCRIPTION : Called by Initialize(), proceed text data loading and dictionary building.
    */

    private static Dictionary<string, string> LoadDictionary(string iLanguage)
    {
        //Load localization sheet
        var data = LoadLocalizationDataGrid();

        //Create dictionary with cell count
        var activeDictionary = new Dictionary<string, string>(data.Count);

        //Get default column (english text will be used as filler for incomplete translation)
        var defaultColumnIndex = 0;
        // Row 0 is the header row. If no header reads "English", the default column stays 0, which
        // is the id column, so missing translations fall back to the id itself.
        for (var i = 0; i < data[0].Count; i++)

        {
            var language = data[0][i];

            if (string.IsNullOrEmpty(language))
            {
                continue;
            }

            if (language.Equals(DefaultLanguage))
            {
                defaultColumnIndex = i;
                break;
            }
        }

        //Find active language column
        var isLanguageFound = false;
        var languageColumnIndex = 0;
        // Language headers are compared with Equals, so case and spelling must match the
        // SystemLanguage enum name.
        for (var i = 0; i < data[0].Count; i++)

        {
            var language = data[0][i];

            if (string.IsNullOrEmpty(language))
            {
                continue;
            }

            if (language.Equals(iLanguage))
            {
                isLanguageFound = true;
                languageColumnIndex = i;
                break;
            }
        }

        // An unknown language uses the English column for every text, not just for the missing
        // ones.
        if (!isLanguageFound)
        {
            languageColumnIndex = defaultColumnIndex;
        }

        //Read line by line and add value in dictionary
        for (var counter = 0; counter < data.Count; counter++)
        {
            // Column 0 holds the text id. Rows with an empty id are ignored.
            var id = data[counter][0];
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }

            // The first row with a given id wins. Later duplicates are logged and dropped.
            if (activeDictionary.ContainsKey(id))
            {
                Debug.LogError("TextManager: Duplicate row. Key (" + id + ") already exist in dictionary");
                continue;
            }

            // This assumes every row has at least as many cells as the language column index. A
            // shorter row throws.
            var text = data[counter][languageColumnIndex];

            //If translation is missing, replace it with english.
            if (string.IsNullOrEmpty(text))
            {
                text = data[counter][defaultColumnIndex];
            }

            // The sheet stores line breaks as the two characters backslash and n. They become CRLF
            // here, so "A\nB" renders on two lines.
            var transformedText = text.Replace("\\n", "\r\n");

            activeDictionary.Add(id, transformedText);
        }

        return activeDictionary;
    }

    /*DESCRIPTION : Load localization file and return list of rows with lists of cell texts.*/

    private static List<List<string>> LoadLocalizationDataGrid()
    {
        //Generate stream from string to get around limitations of encoding change
        var localizationAsString = LoadLocalizationFileString();

        var stream = GenerateStreamFromString(localizationAsString);


        // Blank lines are skipped by the reader, so they never produce empty rows.
        var localizationFile = new CsvFileReader(stream, EmptyLineBehavior.Ignore);

        var data = new List<List<string>>();

        localizationFile.ReadAll(data);
        return data;
    }

#endregion DictionaryLoading

#region Interface

    /*PARAMETERS :
     * - iKey (string) : Text Id.
     * 
     * DESCRIPTION : This function is used to find back the text associated to a specific text id.
    */

    public static string GetText(string iKey)
    {
        // Calls made before Initialize() get an empty string rather than the key.
        if (mActiveDictionary == null)
        {
            Debug.LogError("TextManager: String request while language dictionary is not initialized");
            return string.Empty;
        }

        if (mActiveDictionary.ContainsKey(iKey))
        {
            return mActiveDictionary[iKey];
        }

        // In release builds an unknown id shows the raw key. Debug builds wrap it in pink markers
        // so untranslated ids stand out on screen.
        if (!isDebugModeEnabled)
        {
            return iKey;
        }

        return "<color=pink>## " + iKey + " ##</color>";
    }

#endregion Interface
#region Utilities

    private static string LoadLocalizationFileString()
    {
        var file = Resources.Load(LocalizationFileLocation) as TextAsset;

        if (file == null)
        {
            Debug.LogError("Text Manager: Unable to load localization csv at " + LocalizationFileLocation);
            return null;
        }

        return file.text;
    }

    private static Stream GenerateStreamFromString(string iString)
    {
        var stream = new MemoryStream();
        // StreamWriter defaults to UTF-8. Flush pushes the text into the MemoryStream, and
        // rewinding to 0 lets the reader start at the beginning. The writer is never disposed,
        // because disposing it would close the stream.
        var writer = new StreamWriter(stream);
        writer.Write(iString);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }

#endregion Utilities
}
