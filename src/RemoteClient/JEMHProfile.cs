/*
 * Holds a profile's id, name and description. Equality and hash code use Id alone, so profiles
 * with the same Id match in collections whatever their names.
 */
namespace outlook2jira.RemoteClient
{
    class JEMHProfile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }

        public override string ToString()
        {
            return this.Name + " (ID: " + this.Id + ")";
        }

        public override bool Equals(object obj)
        {
            JEMHProfile tmp = obj as JEMHProfile;
            if (tmp == null)
                return false;
            else
                return Id.Equals(tmp.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
