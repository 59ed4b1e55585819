// Stand-in of the Localizatron plug-in's component: only its enabled switch; no text is localized.
public class LocalizatronCall : UnityEngine.MonoBehaviour { }
