using System.Runtime.CompilerServices;
using System.Text;
using Privobex.Documentation;

namespace Privobex.AlreFen.Licenses;

public abstract record PackageLicenseDeclaration
{
    protected PackageLicenseDeclaration()
    {
    }

    protected virtual Type EqualityContract => typeof(PackageLicenseDeclaration);

    public virtual string? DetectionTypeCode => null;
    public abstract RichDescription GetDescription();
    public override string ToString() => this.GetDescription().ToString();

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack when member
        // printing recurses too deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("DetectionTypeCode = ");
        builder.Append((object?)this.DetectionTypeCode);
        // Returning true tells overriding PrintMembers implementations to write a comma before
        // their own members.
        return true;
    }

    public sealed record Spdx : PackageLicenseDeclaration
    {
        private readonly string[] spdxCodes;

        /// <summary>
        /// Stores the result of LicenseMan.ParseSpdxExpressions, not the raw arguments.
        /// </summary>
        public Spdx(params string[] spdxExpressions) => this.spdxCodes = LicenseMan.ParseSpdxExpressions(spdxExpressions);

        protected override Type EqualityContract => typeof(Spdx);
        /// <summary>
        /// Returns the stored array instance itself, so a change a caller makes to its elements is
        /// seen by this record.
        /// </summary>
        public string[] SpdxCodes => this.spdxCodes;
        public override RichDescription GetDescription() => new("SPDX Expression (", new ListHilite(this.SpdxCodes), ")");
        public override string DetectionTypeCode => "S";
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("SpdxCodes = ");
            // Append(object) calls ToString on the array, so this writes the array's type name
            // rather than the codes.
            builder.Append((object)this.SpdxCodes);
            return true;
        }
    }

    public sealed record File : PackageLicenseDeclaration
    {
        private readonly string fileName;

        public File(string FileName)
        {
            this.fileName = FileName;
        }

        protected override Type EqualityContract => typeof(File);
        /// <summary>
        /// The init accessor writes the same readonly field as the constructor, so an object
        /// initializer can replace the file name.
        /// </summary>
        public string FileName { get => this.fileName; init => this.fileName = value; }
        public override RichDescription GetDescription() => new("Embedded file (", new Hilite(this.FileName), ")");
        public override string DetectionTypeCode => "F";
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("FileName = ");
            builder.Append((object?)this.FileName);
            return true;
        }

        /// <summary>
        /// Enables positional patterns such as File(var name) to extract the file name.
        /// </summary>
        public void Deconstruct(out string FileName)
        {
            FileName = this.FileName;
        }
    }

    public sealed record Url : PackageLicenseDeclaration
    {
        private readonly string licenseUrl;

        public Url(string LicenseUrl)
        {
            this.licenseUrl = LicenseUrl;
        }

        protected override Type EqualityContract => typeof(Url);
        public string LicenseUrl { get => this.licenseUrl; init => this.licenseUrl = value; }
        public override RichDescription GetDescription() => new("URL (", new Hilite(this.LicenseUrl), ")");
        public override string DetectionTypeCode => "U";
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");
            builder.Append("LicenseUrl = ");
            builder.Append((object?)this.LicenseUrl);
            return true;
        }

        public void Deconstruct(out string LicenseUrl)
        {
            LicenseUrl = this.LicenseUrl;
        }
    }

    public sealed record None : PackageLicenseDeclaration
    {
        protected override Type EqualityContract => typeof(None);
        public override RichDescription GetDescription() => new("None");
    }
}
