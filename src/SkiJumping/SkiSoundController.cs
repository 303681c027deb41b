/*
 * Plays the jumper's sounds by polling CurrentState on each Update and comparing it with the state
 * from the previous call, so one-shot actions fire only on entry to a state. Running fades in the
 * ski and wind loops, flying stops the ski loops, landing plays the impact and fades the wind,
 * finishing plays cheers and a crash plays boos.
 */
using UnityEngine;

namespace SkiJumping
{
	public class SkiSoundController {
		private SkiJumperController jumper;
		private UnityEngine.AudioSource jumpingSource;
		private UnityEngine.AudioSource skiWindSource;
		private UnityEngine.AudioSource[] booSources = new UnityEngine.AudioSource[2];
		private SkiJumperController.SkiJumperState lastState;
		private UnityEngine.AudioSource skiCarveSource;
		private UnityEngine.AudioSource windSource;
		private UnityEngine.AudioSource[] cheerSources = new UnityEngine.AudioSource[2];
		/// <summary>
		/// The four crowd sources are looked up scene-wide by name, and the rest under the model's
		/// "Sounds" child, once at construction.
		/// </summary>
		public SkiSoundController (SkiJumperController controller) {
			this.jumper = controller;
			Transform sounds = this.jumper.SkierModel.transform.Find("Sounds");
			this.skiWindSource = ((Component)sounds.Find("SkiWind")).GetComponent<AudioSource>();
			this.skiCarveSource = ((Component)sounds.Find("SkiCarve")).GetComponent<AudioSource>();
			this.jumpingSource = ((Component)sounds.Find("Jumping")).GetComponent<AudioSource>();
			this.windSource = ((Component)sounds.Find("Wind")).GetComponent<AudioSource>();
			
			this.cheerSources[0] = GameObject.Find("Cheer02_Left").GetComponent<AudioSource>();
			this.cheerSources[1] = GameObject.Find("Cheer02_Right").GetComponent<AudioSource>();
	
			this.booSources[0] = GameObject.Find("Boo02_Left").GetComponent<AudioSource>();
			this.booSources[1] = GameObject.Find("Boo02_Right").GetComponent<AudioSource>();						
		}
		public void Update () {
			SkiJumperController.SkiJumperState state = this.jumper.CurrentState;
			if (state == SkiJumperController.SkiJumperState.RUNNING) {
				if (this.lastState != state) {
					this.skiCarveSource.volume = 0f;
					this.skiCarveSource.Play ();
					this.skiWindSource.volume = 0f;
					this.skiWindSource.Play ();
					this.windSource.volume = 0f;
					this.windSource.Play ();
				}
				// Rising by deltaTime/5, the ski sounds reach full volume after 5 seconds, with
				// the wind at half.
				if (this.skiWindSource.volume < 1f) {
					float volume = this.skiWindSource.volume + UnityEngine.Time.deltaTime / 5f;
					volume = UnityEngine.Mathf.Min (1f, volume);
					this.skiWindSource.volume = volume;
					this.skiCarveSource.volume = volume;
					this.windSource.volume = volume * 0.5f;
				}
			}
			// In flight the ski loops go silent and the wind jumps to full.
			if (state == SkiJumperController.SkiJumperState.FLYING && this.lastState != state) {
				this.skiWindSource.Stop ();
				this.skiCarveSource.Stop ();
				this.windSource.volume = 1f;
			}
			if (state == SkiJumperController.SkiJumperState.LANDING) {
				if (this.lastState != state) {
					this.jumpingSource.Play ();
					this.skiCarveSource.volume = 0.5f;
					this.skiCarveSource.Play ();
				}
				// The wind fades out over 2 seconds after touchdown.
				if (this.windSource.volume > 0f) {
					float fadedVolume = this.windSource.volume - UnityEngine.Time.deltaTime / 2f;
					fadedVolume = Mathf.Max (0f, fadedVolume);
					this.windSource.volume = fadedVolume;
				}
			}
			// Any state ordered after LANDING stops the wind on entry.
			if (state > SkiJumperController.SkiJumperState.LANDING && this.lastState != state) {
				this.windSource.Stop ();
			}
			if (state == SkiJumperController.SkiJumperState.FINISH && this.lastState != state) {
				AudioSource[] array = this.cheerSources;
				for (int i = 0; i < array.Length; i++) {
					AudioSource cheer = array[i];
					cheer.Play ();
				}
			}
			if (state == SkiJumperController.SkiJumperState.DONE && this.lastState != state) {
				this.skiCarveSource.Stop ();
			}
			if (state == SkiJumperController.SkiJumperState.CRASH && this.lastState != state) {
				AudioSource[] array2 = this.booSources;
				for (int i = 0; i < array2.Length; i++) {
					AudioSource boo = array2[i];
					boo.Play ();
				}
			}
			// Saved last, so each entry action fires once per state change.
			this.lastState = state;
		}
	}
}
