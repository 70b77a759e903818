/*
 * When the object starts, picks a logo sprite for the current locale from the inspector list and
 * assigns it to the sprite renderer.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
    public class UILocaleLogo : MonoBehaviour
    {

        public Sprite[] sprites;


        void Start()
        {
            // Suffixes are tried in order: the full locale code, its first two letters, then _en.
            // For pt-BR that gives _pt-br, _pt, _en. The first sprite whose name ends with a
            // suffix, ignoring case, wins, and if none match the sprite is set to null.
            string[] suffixes = { "_" + StrawberryDataLoader.Instance.GetLocaleCode().ToLower(), "_" + StrawberryDataLoader.Instance.GetLocaleCode().Substring(0, 2).ToLower(), "_en" };
            SpriteRenderer render = gameObject.GetComponent<SpriteRenderer>();


            Sprite loc = null;
            int i = 0;
            while (null == loc && i < suffixes.Length)
            {
                string suffix = suffixes[i];
                i++;
                foreach (Sprite spr in sprites)
                {
                    if (spr.name.EndsWith(suffix, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        loc = spr;
                        break;
                    }
                }
                
            }

            render.sprite = loc;
        }

    }
