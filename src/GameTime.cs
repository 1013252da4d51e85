/*
 * Holds two frame counts; PModGameplay's snapshot sets both to its count of physics ticks.
 */
namespace PMod.Score {
	public class GameTime {
		public int igtFrames;
		public int katamariControlFrames;

		public GameTime(int igtFrames, int katamariControlFrames) {
			this.igtFrames = igtFrames;
			this.katamariControlFrames = katamariControlFrames;
		}
	}
}
