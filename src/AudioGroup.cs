/*
 * A named audio group that holds sub-groups of clip names, matching the element shape the manifest
 * reader deserializes from XML. ToString builds an indented multi-line summary of the group and
 * its clips, and GetSubGroup finds one sub-group by name.
 */
using System.Linq;
using System.Text;

public class AudioGroup {
    public string name = null;
    
    public AudioSubGroup[] subGroups = null;
    
    
    
    public AudioGroup() {
    }



    public override string ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append("Summery for AudioGroup\n");
        builder.Append("Name:" + name + "\n");
        if(subGroups != null) {
            builder.Append("Sub Groups Count:" + subGroups.Length + "\n");
            foreach(AudioSubGroup subGroup in subGroups) {
                builder.Append("  Sub Group (" + subGroup.name + ")\n");
                foreach(string clipName in subGroup.clipNames) {
                    builder.Append("    " + clipName + "\n");
                }
            }
        }
        else {
            builder.Append("Has no Sub Groups.\n");
        }
        return builder.ToString();
    }

    public AudioSubGroup GetSubGroup(string iSubGroupName) {

        // Returns the first sub-group in array order whose name equals the argument exactly, or
        // null when none matches.
        return subGroups.FirstOrDefault(_audioSubGroup => _audioSubGroup.name == iSubGroupName);
    }
}
