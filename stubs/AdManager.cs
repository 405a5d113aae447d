// A stand-in for the game's ad service: it shows no ads, it prints what it would show or hide.
using System;

public class AdManager {
	public static readonly AdManager Instance = new AdManager();

	public void ShowBanner() {
		Console.WriteLine("[ad] banner shown");
	}

	public void HideBanner() {
		Console.WriteLine("[ad] banner hidden");
	}

	public void ShowFullAd() {
		Console.WriteLine("[ad] full-screen ad shown");
	}

	public void Destroy() {
		Console.WriteLine("[ad] ads closed");
	}
}
