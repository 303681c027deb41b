/*
 * Options screen where each button changes one setting. Language steps to the next edition
 * language; music and effects toggle between full and zero volume. Sound state lives in the user
 * config as id/value pairs keyed by group name. The labels always show the localized current
 * value.
 */
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;

namespace SkiJumping
{
	public class OptionsState : global::c.OptionsBaseState
	{
		public Button ButtonLanguage;
		public Button ButtonMusic;
		public Button ButtonSoundFx;
		public Label LabelSelLanguage;
		public Label LabelSelMusic;
		public Label LabelSelSoundFx;
		private XmlGameUserConfig userConfig;

		public override void OnEnable2()
		{
			base.OnEnable2();
			userConfig = (XmlGameUserConfig)GetState<global::c.UserConfigState>().GetConfig();
			ButtonLanguage.OnClick = ButtonMusic.OnClick = ButtonSoundFx.OnClick = OnButton;
			UpdateLabels();
		}

		private void OnButton(Button button)
		{
			if (button == ButtonLanguage)
			{
				string[] languages = GetState<global::C.AccountState>().Edition.Languages;
				// If the current language is not in the list, nothing changes. With three
				// languages, index 2 wraps to 0.
				for (int i = 0; i < languages.Length; i++)
				{
					if (languages[i] == userConfig.Language)
					{
						userConfig.Language = languages[(i + 1) % languages.Length];
						GetState<global::c.GameBaseState>().ApplyLanguage();
						UpdateLabels();
						// When a session exists, its language follows the new choice.
						if (GetState<global::C.CommandDialog>().GetSession() != null)
						{
							GetState<global::C.CommandDialog>().GetSession().QP = userConfig.Language;
						}
						break;
					}
				}
			}
			else if (button == ButtonMusic)
			{
				bool on = !IsSoundOn(global::b.SoundCatalog.SoundGroup.MUSIC);
				SetSound(global::b.SoundCatalog.SoundGroup.MUSIC, on);
				LabelSelMusic.SetText(global::B.Localizer.Get(on ? "On" : "Off"));
			}
			else if (button == ButtonSoundFx)
			{
				// The effects button drives the AMBIENCE group.
				bool on = !IsSoundOn(global::b.SoundCatalog.SoundGroup.AMBIENCE);
				SetSound(global::b.SoundCatalog.SoundGroup.AMBIENCE, on);
				LabelSelSoundFx.SetText(global::B.Localizer.Get(on ? "On" : "Off"));
			}
		}

		private bool IsSoundOn(global::b.SoundCatalog.SoundGroup group)
		{
			SoundGroupPair pair = userConfig.SoundVolumes.Find(s => s.Id == group.ToString());
			// A missing pair counts as on; any value other than exactly 1, such as 0.5, counts as
			// off, so the next press sets it to 1.
			return pair == null || pair.Value == 1f;
		}

		private void SetSound(global::b.SoundCatalog.SoundGroup group, bool on)
		{
			float volume = on ? 1f : 0f;
			SoundGroupPair pair = userConfig.SoundVolumes.Find(s => s.Id == group.ToString());
			if (pair != null)
			{
				pair.Value = volume;
			}
			else
			{
				SoundGroupPair added = new SoundGroupPair();
				added.Id = group.ToString();
				added.Value = volume;
				userConfig.SoundVolumes.Add(added);
			}
			// Applies the volume live; the config is changed in memory but not saved here.
			GetState<global::b.SoundCatalog>().SetVolume(group, volume);
		}

		private void UpdateLabels()
		{
			LabelSelLanguage.SetText(global::B.Localizer.Get(userConfig.Language));
			bool on = IsSoundOn(global::b.SoundCatalog.SoundGroup.MUSIC);
			LabelSelMusic.SetText(global::B.Localizer.Get(on ? "On" : "Off"));
			on = IsSoundOn(global::b.SoundCatalog.SoundGroup.AMBIENCE);
			LabelSelSoundFx.SetText(global::B.Localizer.Get(on ? "On" : "Off"));
		}
	}
}
