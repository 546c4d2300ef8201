/*
 * Keeps an Image tinted with the shared color picker's color. It seeds the picker with a default
 * when it is still pure white and pushes inspector changes of externalColor into the picker.
 */
using UnityEngine;
using PublicScripts;
using PublicScripts.Store;
using UnityEngine.UI;

namespace EvaluationSceneScripts
{
	public class GazePointScript : MonoBehaviourWrapper
	{
		public Image image;
		private FlexibleColorPicker fcp;

		public Color externalColor;
		private Color internalColor;

		void Start()
		{
			this.fcp = Singleton<ColorPickerStore>.Instance.getColorPicker();
			
			internalColor = externalColor;
			
			// Exact float comparison: only a picker at exactly (1, 1, 1) is replaced with (1,
			// 0.682, 0).
			if (this.fcp.color.r.Equals(1.0f) && this.fcp.color.g.Equals(1.0f) &&(this.fcp.color.b.Equals(1.0f)))
			{
				this.fcp.color = new Color(1.0f, 0.682f, 0.0f);
			}
		}

		void Update()
		{
			//視線カーソルの色に変化があった際に反映する
			if (internalColor != externalColor)
			{
				this.fcp.color = externalColor;
				internalColor = externalColor;
			}
			this.image.color = this.fcp.color;
		}
	}
}
