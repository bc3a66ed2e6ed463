/*
 * Shows an integer with one sprite per digit, lowest digit in digits[0], hiding unused sprites and
 * centring the rest.
 */
using UnityEngine;

public class SpriteNum : MonoBehaviour {
	public string prefix;
	public string suffix;
	public exSprite[] digits;
	public int number;
	
	public float width_ratio = 0.8f;
	public void SetText(int n) {
		
		int digit_len = digits.Length;
		number = n;
		int dig = 0;
		// Zero and negative numbers both show a single 0. Digits beyond the array length are
		// dropped, keeping the lowest ones.
		if(n <= 0) {
			
			if(!digits[0].gameObject.activeSelf) digits[0].gameObject.SetActive(true);
			xUtil.SetAtlasSprite(digits[0], prefix + 0 + suffix, null);
			dig = 1;
		} else {
			while(n > 0) {
				if(!digits[dig].gameObject.activeSelf) digits[dig].gameObject.SetActive(true);
				
				int d = (int)(n % 10);
				xUtil.SetAtlasSprite(digits[dig], prefix + d + suffix, null);
				n /= 10;
				dig++;
				if(dig >= digit_len) break;
			}
		}
		for(int i=dig; i<digit_len; i++) {
			digits[i].gameObject.SetActive(false);
		}
		
		float width = digits[0].width * width_ratio;
		// digits[dig-1] goes leftmost. Three digits of width w sit at -w, 0 and w.
		float left = -((dig-1)*(width/2));
		for(int i=dig-1, j=0; i>=0; i--, j++) {
			digits[i].transform.localPosition = new Vector3(left + j*width, 0, 0);
		}
	}
}
