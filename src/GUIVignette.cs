/*
 * Fades a UI image in and out by driving its alpha with a linear float tweener, exposing the first
 * instance as Main so static Show and Hide need no reference. Awake keeps the image's authored
 * alpha as the visible target and wires each tweened value into the image color. Each fade
 * restarts from the current value, so reversing mid-fade does not jump.
 */
using UnityEngine;

////////////////////////////////////////
// GUIVignette
////////////////////////////////////////
public class GUIVignette : MonoBehaviour
{
	public UnityEngine.UI.Image Image;
	public FloatLinearTweener Alpha;
	public static GUIVignette Main;

	private float visibleAlpha;

	protected void Awake()
	{
		if( Main == null )
			Main = this;

		visibleAlpha = Image.color.a;
		if( !Image.enabled )
		{
			Color c = Image.color;
			c.a = 0.0f;
			Image.color = c;
		}

		Alpha.from = Image.color.a;
		Alpha.onApplyValue += ( float _value ) =>
		{
			Color c = Image.color;
			c.a = _value;
			Image.color = c;
		};
	}

	public static void Show( float _speed = 1.0f )
	{
		if( Main != null )
			Main.DoShow( _speed );
	}

	public static void Hide( float _speed = 1.0f )
	{
		if( Main != null )
			Main.DoHide( _speed );
	}

	public void DoShow( float _speed = 1.0f )
	{
		Image.enabled = true;

		Alpha.from = Alpha.value;
		Alpha.to = visibleAlpha;
		// Drops handlers added by DoHide, so a show that interrupts a hide does not end with the
		// image disabled.
		Alpha.onFinished = null;
		Alpha.forwardSpeed = _speed;
		Alpha.reverseSpeed = _speed;
		Alpha.ResetToBeginning();
		Alpha.PlayForward();
	}

	public void DoHide( float _speed = 1.0f )
	{
		Image.enabled = true;

		Alpha.from = Alpha.value;
		Alpha.to = 0.0f;
		Alpha.forwardSpeed = _speed;
		Alpha.reverseSpeed = _speed;
		Alpha.onFinished += ( bool _direction ) => { Image.enabled = false; };
		Alpha.ResetToBeginning();
		Alpha.PlayForward();
	}

	void Reset()
	{
		Image = this.GetComponent<UnityEngine.UI.Image>();
		if( Image == null )
			Image = this.gameObject.AddComponent< UnityEngine.UI.Image >();
		Alpha = this.GetComponent< FloatLinearTweener >();
		if( Alpha == null )
			Alpha = this.gameObject.AddComponent< FloatLinearTweener >();
	}
}
