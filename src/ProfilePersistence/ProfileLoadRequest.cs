/*
 * Carries the outcome of one local or cloud profile load: the profile when it succeeded, a status,
 * and a fail reason that ToString prints only for Failed.
 */
namespace ProfilePersistence {

	public class ProfileLoadRequest {
		
		public enum Status {
			
			None,
			Loading,
			Completed,
			Failed
		}
		
		public enum Type {
			
			Local,
			Cloud
		}
		
		public readonly Type type;
		
		public PlayerProfile profile;
		
		public Status status;
		
		public ProfilePersistenceController.LoadResult failReason;
		
		/// <summary>
		/// True only when the local main file failed and the backup supplied the profile.
		/// </summary>
		public bool isBackup;

        public ProfileLoadRequest(Type iType) {

            type = iType;
        }

        public override string ToString() {
            return
                "ProfileLoadRequest (" + type.ToString() + "): " +
                "Profile is " + ((profile != null) ? "loaded" : "null") + " " +
                "Status: " + status.ToString() + " " +
                ((status == Status.Failed) ? "Fail Reason : " + failReason.ToString() : string.Empty);
        }
	}	
}
