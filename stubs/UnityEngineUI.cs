// Stand-in for Unity's UI text (UnityEngine.UI) and the UnityEngine.SocialPlatforms namespace that
// SecurityManager imports; no renderer here.
namespace UnityEngine.SocialPlatforms
{
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
