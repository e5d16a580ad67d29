namespace ProfilePersistence {

	/// <summary>
	/// The cloud's counterpart of LocalLoader. It holds nothing: the cloud file is written through
	/// PlatformGameService.CloudSaveProfile and arrives through its CloudSaveFileStringLoaded event,
	/// which ProfilePersistenceController.ParseCloudFile reads.
	/// </summary>
	public class CloudLoader {

		public CloudLoader() { }
	}
}
