// Stand-in for NGUI's UIDrawCall: only its Clipping kinds (nothing is drawn).
public class UIDrawCall
{
	public enum Clipping { None, HardClip }
}
