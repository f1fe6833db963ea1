/*
 * A selectable story option made of a description key, an icon, and serialized actions that Select
 * applies to the story's session environment.
 */
using UnityEngine;

namespace Balance
{
	public class StoryEventChoise
	{
		public string description
		{
			get
			{
				return LC.T(this.descriptionKey);
			}
		}

		/// <summary>
		/// story must implement IGameSessionEnvironmentHolder; otherwise the as-cast yields null
		/// and reading env throws. Each action receives the same env, in array order, and an empty
		/// array does nothing.
		/// </summary>
		public void Select(IStory story)
		{
			IGameSessionEnvironment env = (story as IGameSessionEnvironmentHolder).env;
			foreach (IStoryEventAction storyEventAction in this.actions)
			{
				storyEventAction.Apply(env);
			}
		}

		[SerializeField]
		private IStoryEventAction[] actions;

		[SerializeField]
		protected string descriptionKey = string.Empty;

		public AssetRef<Sprite> icon;
	}
}
