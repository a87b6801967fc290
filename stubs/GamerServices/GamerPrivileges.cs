// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerPrivileges, which MonoGame
// lacks: what a signed-in profile may do. Only a LIVE account may buy content, and the only profile
// here is signed in locally, so AllowPurchaseContent follows the gamer's LIVE sign-in.
namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class GamerPrivileges
    {
        private readonly bool allowPurchaseContent;

        internal GamerPrivileges(bool allowPurchaseContent)
        {
            this.allowPurchaseContent = allowPurchaseContent;
        }

        public bool AllowPurchaseContent
        {
            get { return allowPurchaseContent; }
        }
    }
}
