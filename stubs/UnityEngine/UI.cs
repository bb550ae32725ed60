// Stand-in for the Unity engine's UI components: only the members that src/, example/ and tests/ call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Dropdown : MonoBehaviour
    {
        public List<OptionData> options = new List<OptionData>();
        public int value;

        public class OptionData
        {
            public string text;
        }

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public void AddOptions(List<string> texts)
        {
            options.AddRange(texts.Select(text => new OptionData { text = text }));
        }
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
