// Stand-in for NGUI's UIFilledSprite: a sprite drawn up to its fillAmount.
public class UIFilledSprite : UISprite
{
}
