/*
 * Pairs the surface kind a hit test found with the Model that reported it; Model.HitTest leaves
 * Model null when the point lies off every road.
 */
namespace Soccer_World_Cup.Components
{
    public class HitTestResult
    {
        #region Properties

        public HitTestResultType Type { get; set; }
        public Model Model { get; set; }
        #endregion

        #region Methods

        public HitTestResult( HitTestResultType type, Model model )
        {
            Type = type;
            Model = model;
        }
        #endregion
    }
}
