using System;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Plain value holder; two instances compare equal when SMID, CategoryId and CategoryName all
    /// match with ordinal, case-sensitive string comparison.
    /// </summary>
    public class LearnCategory
    {
        /// <summary>
        /// SMID
        /// </summary>
        private string _smid = String.Empty;

        /// <summary>
        /// Category id
        /// </summary>
        private string _categoryId = String.Empty;

        /// <summary>
        /// Category name
        /// </summary>
        private string _categoryName = string.Empty;

        /// <summary>
        /// Construct
        /// </summary>
        public LearnCategory()
        {
            this._smid = String.Empty;
            this._categoryId = String.Empty;
            this._categoryName = String.Empty;
        }

        /// <summary>
        /// SMID
        /// </summary>
        public string SMID
        {
            get { return this._smid; }
            set { this._smid = value; }
        }

        /// <summary>
        /// CategoryId
        /// </summary>
        public string CategoryId
        {
            get { return this._categoryId; }
            set { this._categoryId = value; }
        }

        /// <summary>
        /// CategoryName
        /// </summary>
        public string CategoryName
        {
            get { return this._categoryName; }
            set { this._categoryName = value; }
        }

        /// <summary>
        /// Override the equals method comparing the SMID, CategoryId, CategoryName
        /// </summary>
        /// <param name="obj">obj is LearnCategory object</param>
        /// <returns>true/false</returns>
        public override bool Equals(object obj)
        {
            // A null or non-LearnCategory argument yields null here, so Equals returns false
            // rather than throwing.
            LearnCategory LearnCategorys = obj as LearnCategory;

            return LearnCategorys != null
                && LearnCategorys.CategoryId == CategoryId
                && LearnCategorys.CategoryName == CategoryName
                && LearnCategorys.SMID == SMID;
        }

        /// <summary>
        /// Default Hash code
        /// </summary>
        /// <returns>0</returns>
        public override int GetHashCode()
        {
            // The constant hash keeps equal objects hashing alike even after the mutable
            // properties change, but every instance shares one bucket, so hashed lookups degrade
            // to linear scans.
            return 0;
        }
    }
}
