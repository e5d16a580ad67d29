/*
 * Shows a popup with a header, a message from the caller and an OK button on a backplate sized
 * from the GUI camera's viewport. The constructor builds the background, close button, OK button
 * and three text meshes, then calls UpdateGuiPositions to place them. Clicking either the close
 * button or the OK button disables the popup.
 */
using UnityEngine;


public class ShopPlaceholderPopup : GuiPopup
{
	private GuiButton mOkBtn;

	private TextMesh mButtonText;
	private TextMesh mHeaderText;
	private TextMesh mMessageText;

	public ShopPlaceholderPopup( Camera iGuiCamera, string iText ) : base( iGuiCamera )
	{
		CreateBackground();
		CreateCloseButton();
		
		mOkBtn = LoadButton( 0.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive" );
		
		mHeaderText = CreateTextMesh( "Gui/Font/GOTHICB HiRes" );
		mHeaderText.text = popupName;
		mHeaderText.anchor = TextAnchor.LowerCenter;
		
		mHeaderText.transform.localScale = Vector3.one * 0.01349906f;

		mMessageText = CreateTextMesh();
		mMessageText.anchor = TextAnchor.MiddleCenter;		
		mMessageText.transform.localScale = Vector3.one * 0.02205726f;
		mMessageText.text = iText;
		
		mButtonText = CreateTextMesh( "Gui/Font/GOTHICB HiRes");
		mButtonText.anchor = TextAnchor.MiddleCenter;		
		mButtonText.transform.localScale = Vector3.one * 0.01370632f;
		mButtonText.text = "OK";
		mButtonText.color = new Color32(83, 137, 1, 255);
		
		UpdateGuiPositions();
	}
	
	protected override string popupName
	{
		get { return "Shop Placeholder"; }
	}

	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();

		Vector3 lViewPortBottomLeftPos = mGuiCamera.ViewportToWorldPoint( new Vector3( 0.0f, 0.0f,0.0f ) );
		Vector3 lViewPortTopRightPos = mGuiCamera.ViewportToWorldPoint( new Vector3( 1.0f, 1.0f,0.0f ) );
		float lViewPortWidth = Mathf.Abs( lViewPortBottomLeftPos.x - lViewPortTopRightPos.x );
		// The backplate spans the full viewport width and 45% of its height; for example, a 10 x 6
		// world-unit viewport gives a 10 x 2.7 plate.
		Vector2 lBackplaneSize = new Vector2( lViewPortWidth, Mathf.Abs( lViewPortBottomLeftPos.y - lViewPortTopRightPos.y ) * 0.45f );
		
		mBackplate.transform.position = lBackplaneSize * 0.5f;
		mBackplate.transform.position += new Vector3( 0.0f, 0.0f, - 0.5f );
		
		mBackplateMeshFilter.mesh = GenerateBackplateMesh( lBackplaneSize );
		
		Vector3 lCloseBtnOffset = new Vector3( -0.02f, -0.03f, 0.0f ) * mScale;
		// Pins the close button inside the plate's top-right corner by subtracting its
		// half-extents, then moves it inward by an offset scaled with mScale.
		mCloseButton.position = new Vector3( lBackplaneSize.x * 0.5f, lBackplaneSize.y * 0.5f, -0.6f ) - new Vector3( mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y, 0.0f ) + lCloseBtnOffset;
		
		float yOffsetPopupName = -0.05f * mScale;
		mHeaderText.transform.position = new Vector3 ( 0.0f, lBackplaneSize.y * 0.5f + yOffsetPopupName, -0.6f );
		
		// The OK button is centered on the plate's bottom edge, and its label follows it with a
		// small upward and z offset.
		mOkBtn.position = new Vector3(  0.0f, -lBackplaneSize.y * 0.5f, -0.6f );

		mButtonText.transform.position = mOkBtn.position + new Vector3( 0.0f, 0.005f, -0.01f );
		
		mMessageText.transform.position = new Vector3( 0.0f, 0.055f, -0.6f);
	}
	
	protected override void OnInputClick( Ray iTouchRay )
	{
		if ( mCloseButton.Raycast( iTouchRay ) )
		{
			Disable();
		}
		
		if ( mOkBtn.Raycast( iTouchRay ) )
		{
			Disable();
		}
	}
}
