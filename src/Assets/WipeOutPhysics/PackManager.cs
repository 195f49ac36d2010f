// Tracks each racer's progress round the logical spline, so the race controller
// can predict how long each racer will take to finish the race.
public class PackManager {

	int m_numLogicalSegments;

	bool [] m_registered;
	int [] m_lastSegment;
	int [] m_segmentsMoved;
	float [] m_time;

	public PackManager(int numLogicalSegments, int numRacers) {
		m_numLogicalSegments = numLogicalSegments;

		m_registered = new bool[numRacers];
		m_lastSegment = new int[numRacers];
		m_segmentsMoved = new int[numRacers];
		m_time = new float[numRacers];

		ResetRacers();
	}

	public void AddHuman(int racer) {
		m_registered[racer] = true;
	}

	public void ResetRacers() {
		for(int i = 0; i < m_time.Length; i++) {
			m_lastSegment[i] = -1;
			m_segmentsMoved[i] = 0;
			m_time[i] = 0.0f;
		}
	}

	public void UpdateRacer(int racer, int logicalSegment, float dt) {
		if(!m_registered[racer]) {
			return;
		}

		// first update since the reset, just note where we are
		if(m_lastSegment[racer] < 0) {
			m_lastSegment[racer] = logicalSegment;
		}

		// segments moved, wrapping at the lap (over the finish line either way)
		int moved = logicalSegment - m_lastSegment[racer];
		if(moved > m_numLogicalSegments / 2) {
			moved -= m_numLogicalSegments;
		} else if(moved < -m_numLogicalSegments / 2) {
			moved += m_numLogicalSegments;
		}

		m_segmentsMoved[racer] += moved;
		m_time[racer] += dt;
		m_lastSegment[racer] = logicalSegment;
	}

	public float PredictTotalRaceTimeForRacer(int racer, float raceTime, int logicalSegment, int lapsRemaining, out float predictedLapTime) {

		// not moved yet, no idea
		if(m_segmentsMoved[racer] <= 0) {
			predictedLapTime = float.PositiveInfinity;
			return float.PositiveInfinity;
		}

		float segmentsPerSecond = m_segmentsMoved[racer] / m_time[racer];

		predictedLapTime = m_numLogicalSegments / segmentsPerSecond;

		// the rest of this lap, then the laps remaining
		float restOfLap = (m_numLogicalSegments - logicalSegment) / segmentsPerSecond;

		return raceTime + restOfLap + (lapsRemaining * predictedLapTime);
	}
}
