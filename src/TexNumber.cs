/*
 * Shows an integer as a row of digit sprites named npref + digit + nsuff, placed according to the
 * anchor, and hides unused digit objects. Start gives every digit one shared copy of the material,
 * so SetMaterialAlpha fades all digits together and must come after Start.
 */
using UnityEngine;

public enum TexNumberAnchor
{
	CENTER,
	LEFT,
	RIGHT
}

public class TexNumber : MonoBehaviour
{
	public exSprite[] digits;
	public TexNumberAnchor anchor = TexNumberAnchor.CENTER;
	
	public int Number;
	private int nDigits;
	
	private Color digitColor;
	
	public float dwidth = 23;
	public float dheight = 32;
	public float spacing = 1;
	
	public string npref = "sk0";
	public string nsuff = "_gui";
	
	private Material nm;
	
	void Start()
	{
		nm = new Material( digits[0].gameObject.GetComponent<Renderer>().sharedMaterial );
		for( int i = 0; i < digits.Length; i++ )
		{
			digits[i].gameObject.GetComponent<Renderer>().material = nm;
			
		}
		
		digitColor = nm.color;
	}
	
	public bool isEmpty;
	
	public void SetBlank()
	{
		isEmpty = true;
		for( int i = 0; i < digits.Length; i++ )
		{
			digits[i].gameObject.SetActive( false );
		}
	}
	
	public void SetNumber(int num)
	{
		Number = num;
		MakeNumber();
	}
	
	public void SetMaterialAlpha(float a)
	{
		digitColor.a = a;
		nm.color = digitColor;
	}
	
	private void MakeNumber()
	{
		// calc digits
		nDigits = 1;
		int n = Number;
		while( n >= 10 )
		{
			n /= 10;
			nDigits ++;
		}
		
		float start = 0;
		float theWid = dwidth*spacing;
		float fwid = nDigits*theWid;
		
		// For 123 with width 23 and spacing 1, fwid is 69. CENTER places the digits at -23, 0 and
		// 23, LEFT from 11.5 to 57.5, and RIGHT from -57.5 to -11.5.
		switch( anchor )
		{
		case TexNumberAnchor.CENTER:
			start = -fwid/2 - theWid/2;
			break;
			
		case TexNumberAnchor.LEFT:
			start = -theWid/2;
			break;
			
		case TexNumberAnchor.RIGHT:
			start = -fwid - theWid/2;
			break;
		}
		
		float begin = start + fwid;
		
		n = Number;
		float curpos = begin;
		
		// Digits are written ones first, moving left from begin one step at a time.
		for( int i = 0; i < nDigits; i++ )
		{
			xUtil.SetAtlasSprite(digits[i], npref + (n%10) + nsuff, (exAtlas)null);
			n /= 10;
			
			digits[i].transform.localPosition = new Vector3( curpos, 0, 0 );
			curpos -= theWid;
			
			digits[i].gameObject.SetActive( true );
		}
		
		for( int i = nDigits; i < digits.Length; i++ )
		{
			digits[i].gameObject.SetActive( false );
		}
		
		isEmpty = false;
	}
}
