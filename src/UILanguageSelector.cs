/*
 * Sets the game language from the embedded language, or from a forced one, and keeps a flag button
 * matching it. Initialize has to run first, because it caches the data loader and the FlagStates
 * object that OnFlagClick and SetupButton use. A SWITCH selector toggles between English and
 * defaultLanguage on each click, and a POPUP selector opens the language popup. Clicking while
 * that popup is on the stack pops the top popup instead.
 */
using UnityEngine;

public class UILanguageSelector : MonoBehaviour {

    public enum Type
    {
        NONE,
        SWITCH,
        POPUP
    }
    public Type SelectorType;

    StrawberryDataLoader dataLoader;
    GameObject m_pFlagStates;

    string embeddedLanguage;
    string defaultLanguage;

    public string EmbeddedLanguage
    {
        // Reading this property has a side effect: when ForcedLang is set, it also writes
        // ForcedLang into CurrentLanguage.
        get
        {
            string strEmbeddedLang = GetEmbeddedLanguage();

			if (StrawberryDataLoader.ForcedLang != null) {
				strEmbeddedLang = StrawberryDataLoader.CurrentLanguage = StrawberryDataLoader.ForcedLang;
			}

            return strEmbeddedLang;
        }
    }

    public string DefaultLanguage {
        get {
            string strDefaultLanguage = defaultLanguage;

			if (StrawberryDataLoader.ForcedLang != null) {
				strDefaultLanguage = StrawberryDataLoader.ForcedLang;
			}
			
			return strDefaultLanguage;
        }
    }

    private string GetEmbeddedLanguage()
    {
        return "en";
    }

    public void Initialize()
    {
        dataLoader = StrawberryDataLoader.Instance;
        embeddedLanguage = EmbeddedLanguage;
        defaultLanguage = EmbeddedLanguage;

        Debug.Log("embeddedLanguage: " + embeddedLanguage + " defaultLanguage: " + defaultLanguage);
        
        string strYes = StrawberryDataLoader.Instance.GetLocaleString("yes");

        // if embeddedLanguage isn't supported, set english as default language
        if (strYes.Length <= 0)
        {
            defaultLanguage = "en";
        }

        StrawberryDataLoader.Instance.ChangeLanguage(embeddedLanguage);

        // A NONE selector returns here, so FlagStates is never looked up and the button is never
        // set up.
        if (SelectorType == Type.NONE)
        {
            return;
        }

        m_pFlagStates = GameObject.Find("FlagStates");

        if (defaultLanguage == "en")
        {
            SetupButton(defaultLanguage);
        }
        else
        {
            SetupButton("en");
        }
    }

    private void OnFlagClick(UIButton kButton)
    {
        if (SelectorType == Type.NONE)
        {
            return;
        }

        if (Manager<UIManager>.Get().IsPopupInStack("PopupLanguage"))
        {
            Manager<UIManager>.Get().PopPopup();
            return;
        }

        if (SelectorType == Type.SWITCH)
        {
            // Switches to English when the current language is not English; otherwise switches to
            // defaultLanguage.
            if (StrawberryDataLoader.CurrentLanguage != "en")
            {
                SetupButton(EmbeddedLanguage);
                dataLoader.ForceChangeLanguage("en");
            }
            else
            {
                SetupButton("en");
                dataLoader.ForceChangeLanguage(defaultLanguage);
            }

            // Refills the store and tells the start page, so that their texts pick up the new
            // language.
            UIStorePanel store = FindObjectOfType<UIStorePanel>();
            if (store != null)
            {
                store.FillPanel();
            }

            if (Manager<UIManager>.Get().ActivePageName.Equals("StartPage"))
            {
                Manager<UIManager>.Get().ActivePage.gameObject.GetComponent<UIStartPage>().OnLanguageChanged();
            }
        }
        else if (SelectorType == Type.POPUP)
        {
            Manager<UIManager>.Get().PushPopup("PopupLanguage");
        }
    }

    public void SetupButton(string strLang)
    {
        // The code pt maps to the br flag and pt-PT to the pt flag. Because pt is checked first,
        // an input of pt ends as br.
        if (strLang.Equals("pt"))
        {
            strLang = "br";
        }

        if (strLang.Equals("pt-PT")) {
            strLang = "pt";
        }

        // cambiamos el estado del boton
        foreach (Transform state in m_pFlagStates.transform)
        {
            // Only children with two-letter names count as flags, and other children are left as
            // they are. Only the flag named strLang is shown, or none if no name matches.
            if (state.gameObject.name.Length != 2)
            {
                continue;
            }
            else
            {
                state.gameObject.renderer.enabled = ((state.gameObject.name == strLang));
            }
        }
    }
}
