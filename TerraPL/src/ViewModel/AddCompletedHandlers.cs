/*
 * Two signatures for handlers called when solutions or problems finish being added.
 */
using System;

namespace TerraPL.ViewModel
{
    public delegate void SolutionsAddCompletedHandler(object sender, EventArgs args);

    public delegate void ProblemsAddCompletedHandler(object sender, EventArgs args);
}
