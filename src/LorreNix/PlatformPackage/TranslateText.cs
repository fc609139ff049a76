/*
 * Picks English or French text by comparing the I2 Localization current language with "French";
 * any other language gets the English text.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

namespace LorreNix.PlatformPackage
{
    [ExecuteInEditMode]
    public class TranslateText : MonoBehaviour
    {
        [TextArea(3, 10)]
        public string EnglishText;
        [TextArea(3, 10)]
        public string FrenchText;
        
        // Start is called before the first frame update
        void Start()
        {
            // Runs at start, and in the editor too because of ExecuteInEditMode; this component
            // sets the text only here.
            GetComponent<Text>().text = (LocalizationManager.CurrentLanguage == "French") ? FrenchText : EnglishText;
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public static string GetTranslation(string EN, string FR)
        {
            return (LocalizationManager.CurrentLanguage == "French") ? FR : EN;
        }
    }
    
}
