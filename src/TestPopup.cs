/*
 * A minimal popup with a backplate and one exit button; clicking the button disables the popup.
 */
using UnityEngine;


public class TestPopup : GuiPopup
{
	private GuiButton mExitBtn;
	
	public TestPopup( Camera iGuiCamera ) : base( iGuiCamera )
	{
		mExitBtn = LoadButton( 0.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive" );
		
		CreateBackground();
		
		UpdateGuiPositions();
	}
	
	protected override string popupName
	{
		get { return "TestPopup"; }
	}

	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();

		Vector3 lViewPortBottomLeftPos = mGuiCamera.ViewportToWorldPoint( new Vector3( 0.0f, 0.0f,0.0f ) );
		Vector3 lViewPortTopRightPos = mGuiCamera.ViewportToWorldPoint( new Vector3( 1.0f, 1.0f,0.0f ) );
		float lViewPortWidth = Mathf.Abs( lViewPortBottomLeftPos.x - lViewPortTopRightPos.x );
		// The backplate is 30% of the viewport in each dimension; a 10 x 6 viewport gives 3 x 1.8.
		Vector2 lViewPortSize = new Vector2( lViewPortWidth, Mathf.Abs( lViewPortBottomLeftPos.y - lViewPortTopRightPos.y ) ) * 0.3f;
		
		mBackplate.transform.position = lViewPortSize * 0.5f;
		mBackplate.transform.position += new Vector3( 0.0f, 0.0f, - 0.5f );
		
		mBackplateMeshFilter.mesh = GenerateBackplateMesh( lViewPortSize );

		// The exit button uses a fixed local position and does not follow the plate size.
		mExitBtn.localPosition = new Vector3( 0.0f, -0.247f, -0.548f );
	}
	
	protected override void OnInputClick( Ray iTouchRay )
	{
		if ( mExitBtn.Raycast( iTouchRay ) )
		{
			Disable();
		}
	}
}
