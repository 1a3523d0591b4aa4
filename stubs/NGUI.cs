// Stand-in for the NGUI widgets that the shop row uses: each keeps what is set on it as plain
// state, and draws and animates nothing.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text;
}

public class UISprite : MonoBehaviour
{
    public string spriteName;
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}

public class TweenScale : MonoBehaviour
{
    public bool atStart;
    public bool playingForward;

    public void Reset()
    {
        atStart = true;
        playingForward = false;
    }

    public void PlayForward()
    {
        playingForward = true;
    }
}
