// Stand-in for TextMeshPro (TMPro): a UI text component that keeps its text; no renderer here.
using UnityEngine;

namespace TMPro;

public class TextMeshProUGUI : Component
{
    public string text;

    public void SetText(string text) => this.text = text;
}
