/*
 * Shows the best-score record at the top centre of the GUI camera on a backplate, together with a
 * coloured multiplier label. UpdateScore reads the multiplier and record, formats them and lays
 * the elements out again. The layout shrinks the score text when it would be wider than the
 * backplate's allowed width.
 */
using System.Globalization;
using UnityEngine;

    public class MenuMaxScoreIndicator
    {
        public MenuMaxScoreIndicator(Camera iGuiCamera)
        {
		    mGuiCamera = iGuiCamera;
		
			mBackplate = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Menu Gui/MainMenu_MaxScoreBackplate",
			                                    ResourceUtils.MaterialType.Gui, "Gui Score Backplate");
			
			mBackplate.transform.parent = iGuiCamera.transform;
			mBackplate.layer = (int)Layers.GUI;
			mBackplate.transform.localScale *= 0.095f;

			mMultiplier = new GuiScoreMultiplier("Gui/Font/GOTHICB HiRes");
			mMultiplier.layer = (int)Layers.GUI;
			mMultiplier.parent = mGuiCamera.transform;
			mMultiplier.localScale = Vector3.one * 0.012f;
			// This shortens the default offset of the multiplier's back text to 70%.
			mMultiplier.backOffset *= 0.7f;
			mMultiplier.color = new Color32(172, 249, 21, 255);
			mMultiplier.colorBack = new Color32(80, 153, 34, 255);
			mMultiplier.anchor = TextAnchor.MiddleCenter;
			mMultiplier.angle = 15;

			mScoreCounterTM = CreateTextMesh(iGuiCamera.gameObject);
	        mScoreCounterTM.name = "Stats Indicator ScoreCountTM";
	        mScoreCounterTM.anchor = TextAnchor.MiddleCenter;
	        mScoreCounterTM.text = "0";
	        mScoreCounterTMRenderer = mScoreCounterTM.GetComponent<MeshRenderer>();
        }
    
		public void UpdateGuiPositions ()
		{
			Vector3 wTopLeftPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)); 
			
			var wBackplateBounds = mBackplate.GetComponent<MeshRenderer>().bounds;
			mBackplate.transform.position = 
				new Vector3(0, wTopLeftPoint.y - wBackplateBounds.extents.y-0.04f, 0);

            // The multiplier uses a fixed world position that does not follow the viewport.
            mMultiplier.position = new Vector3(-0.24f, 0.9137f, -0.10f);

			mScoreCounterTM.transform.position = mBackplate.transform.position + new Vector3(0, 0, -0.01f);
			// The scale is reset before the fit check, so repeated layouts do not keep shrinking
			// the text.
			mScoreCounterTM.transform.localScale = Vector3.one * 0.020f;
			
			float wPureScoreExtentsX = mScoreCounterTMRenderer.bounds.extents.x;
			
			float wMaxScoreExtentsX = 0.17f;
			if(wPureScoreExtentsX > wMaxScoreExtentsX)
			{
				// Text with half-width 0.34 gets a factor of 0.5, which brings its scale to 0.01.
				float wScaleFactor = wMaxScoreExtentsX / wPureScoreExtentsX;
				mScoreCounterTM.transform.localScale *= wScaleFactor;
			}
		}  
		
		public void UpdateScore()
		{
			mMultiplier.text = "x" + CastleManager.castleEffects.multiplier;
			      
			NumberFormatInfo wNumberFormat =
					(NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			wNumberFormat.NumberGroupSeparator = ",";
			mScoreCounterTM.text = ProfileManager.profile.scoreRecord.ToString("#,0", wNumberFormat);
			// The width of the text depends on the new score, so the layout and fit are done
			// again.
			UpdateGuiPositions();
		}
		
		private TextMesh CreateTextMesh(GameObject iRoot)
		{
	        var wTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
	        wTextMesh.gameObject.layer = (int)Layers.GUI;
	        wTextMesh.transform.parent = iRoot.transform;
	        // UpdateGuiPositions replaces this starting scale with 0.020.
	        wTextMesh.transform.localScale = Vector3.one * 0.0155f;
	        wTextMesh.text = "0";
	        return wTextMesh;
		}

		private readonly Camera mGuiCamera;

		private GameObject mBackplate;

	    private GuiScoreMultiplier mMultiplier;
		
		private TextMesh mScoreCounterTM;
		
		private MeshRenderer mScoreCounterTMRenderer;
    }
