/*
 * Stand-in for the instrument's thermal cycler (PCR) boards: the thermal board 0x02 (two peltier
 * block zones A and B, the hot top) and the hot-top lid drives X 0x22 and Z 0x42 (001
 * ThermalCyclerModule, ThermalCommand; 003 PCRSelfTest).
 *
 * Thermal board: PCR_GENERAL_CONFIG (0x21: zone 1 A / 2 B, segment count, preheat, hot-top degC),
 * PCR_PROGRAM_PLATEAUS (0x22: segment, plateau count, cycles) and PCR_TEMPERATURE_PLATEAU_DURATION
 * (0x23: segment, plateau, big-endian hundredths of degC, big-endian seconds) program a profile,
 * which PCR_INSTRUCTION_START (0x24) runs on the configured zone: each plateau ramps the block to
 * its temperature (ramp status Ramping), holds it for its duration (PIDRegion), then the next
 * plateau, cycle and segment follow; at the end the cycler is idle again. PCR_THERMAL_CYCLER_STATUS
 * (0x2A) pauses (3), resumes (4), stops (5) the profile or clears it (6); PCR_START_STOP_HOTTOP
 * (0x29) runs the hot top to the configured temperature (1) or switches it off (0). Temperatures
 * move toward their set-point at a fixed rate; a block or hot top that is not driven goes back to
 * the room. GETs answer from that state: the running info (0x26), the thermistors (0x27 zone A
 * 1-4; 0x28 zone B 5-6, hot top, heat sink at room temperature) and the programmed profile.
 * Lid drives: GotoAbsolutePosition (0x09) moves to the big-endian step count, Homing (0x10) to 0;
 * a GET of the actual step count (0xD0) answers the position, MOTOR_STATUS (0x1B) Initial until
 * the drive first moves, Home after homing, Ready after a goto. Called with s_lock held.
 */
#define PCR_BOARD 0x02
#define PCR_BLOCK_RATE 2.0	/* degC per second, both block zones */
#define PCR_HOTTOP_RATE 1.0	/* degC per second */
#define PCR_ROOM (ROOM_TEMPERATURE_CENTI / 100.0)
#define PCR_SEGMENTS 32
#define PCR_PLATEAUS 32

enum { PCR_IDLE = 1, PCR_IN_PROGRESS = 2, PCR_PAUSE = 3 };	/* 001 ThermalCyclerStatus */
enum { RAMP_IDLE = 0, RAMP_RAMPING = 1, RAMP_PID = 3 };		/* 001 RampStatus */

static struct
{
	double zone[2], hotTop, holdLeft, lastTime;
	uint8_t config[4], plateaus[PCR_SEGMENTS], cycles[PCR_SEGMENTS];
	uint16_t centi[PCR_SEGMENTS][PCR_PLATEAUS], seconds[PCR_SEGMENTS][PCR_PLATEAUS];
	int hotTopOn, status, ramp, runZone, segment, plateau, cycle;
	int32_t position[2];
	uint8_t motorState[2];
} s_pcr = { .zone = { PCR_ROOM, PCR_ROOM }, .hotTop = PCR_ROOM, .config = { 1 }, .status = PCR_IDLE, .motorState = { 1, 1 } };

/* Moves *t toward target at rate for up to dt seconds; returns the seconds used. */
static double pcr_toward(double *t, double target, double rate, double dt)
{
	double need = (target > *t ? target - *t : *t - target) / rate;
	if (need <= dt)
	{
		*t = target;
		return need;
	}
	*t += (target > *t ? rate : -rate) * dt;
	return dt;
}

/* The next plateau, cycle or segment of the running profile, or the end of it. */
static void pcr_next(void)
{
	int last = s_pcr.segment;
	s_pcr.ramp = RAMP_RAMPING;
	if (++s_pcr.plateau < s_pcr.plateaus[s_pcr.segment])
		return;
	s_pcr.plateau = 0;
	if (++s_pcr.cycle <= s_pcr.cycles[s_pcr.segment])
		return;
	s_pcr.cycle = 1;
	while (++s_pcr.segment < s_pcr.config[1] && s_pcr.segment < PCR_SEGMENTS && s_pcr.plateaus[s_pcr.segment] == 0)
		;
	if (s_pcr.segment < s_pcr.config[1] && s_pcr.segment < PCR_SEGMENTS)
		return;
	s_pcr.segment = last;
	s_pcr.plateau = s_pcr.plateaus[last] - 1;
	s_pcr.status = PCR_IDLE;
	s_pcr.ramp = RAMP_IDLE;
}

/* Brings temperatures and the profile up to now. */
static void pcr_advance(void)
{
	double t = clock_seconds();
	double dt = s_pcr.lastTime > 0 ? t - s_pcr.lastTime : 0, left = dt;
	s_pcr.lastTime = t;
	pcr_toward(&s_pcr.hotTop, s_pcr.hotTopOn ? s_pcr.config[3] : PCR_ROOM, PCR_HOTTOP_RATE, dt);
	while (s_pcr.status == PCR_IN_PROGRESS && left > 0)
	{
		if (s_pcr.ramp == RAMP_RAMPING)
		{
			double target = s_pcr.centi[s_pcr.segment][s_pcr.plateau] / 100.0;
			left -= pcr_toward(&s_pcr.zone[s_pcr.runZone], target, PCR_BLOCK_RATE, left);
			if (s_pcr.zone[s_pcr.runZone] == target)
			{
				s_pcr.ramp = RAMP_PID;
				s_pcr.holdLeft = s_pcr.seconds[s_pcr.segment][s_pcr.plateau];
			}
		}
		else if (s_pcr.holdLeft > left)
		{
			s_pcr.holdLeft -= left;
			left = 0;
		}
		else
		{
			left -= s_pcr.holdLeft;
			pcr_next();
		}
	}
	for (int i = 0; i < 2; i++)
		if (s_pcr.status == PCR_IDLE || i != s_pcr.runZone)
			pcr_toward(&s_pcr.zone[i], PCR_ROOM, PCR_BLOCK_RATE, i == s_pcr.runZone ? left : dt);
}

static void pcr_put16(uint8_t *p, double value)
{
	int v = (int)(value * 100 + 0.5);
	p[0] = (uint8_t)(v >> 8);
	p[1] = (uint8_t)v;
}

static int pcr_motor(const Frame *req, Frame *rsp)
{
	int axis = req->destination == 0x22 ? 0 : 1;
	if (req->command == 0x04 && req->dataID == 0x10)
	{
		s_pcr.position[axis] = 0;
		s_pcr.motorState[axis] = 2;
	}
	else if (req->command == 0x04 && req->dataID == 0x09 && req->size >= 4)
	{
		s_pcr.position[axis] = be32_get(req->data);
		s_pcr.motorState[axis] = 8;
	}
	else if (req->command == 0x05 && req->dataID == 0x1B)
	{
		rsp->size = 1;
		rsp->data[0] = s_pcr.motorState[axis];
	}
	else if (req->command == 0x05 && req->dataID == 0xD0)
		reply32(rsp, s_pcr.position[axis]);
	return 0;
}

static int pcr_model(const Frame *req, Frame *rsp)
{
	const uint8_t *d = req->data;
	if (req->destination == 0x22 || req->destination == 0x42)
		return pcr_motor(req, rsp);
	if (req->destination != PCR_BOARD)
		return 0;
	pcr_advance();
	if (req->command == 0x04)
	{
		if (req->dataID == 0x21 && req->size >= 4)
			memcpy(s_pcr.config, d, 4);
		else if (req->dataID == 0x22 && req->size >= 3 && d[0] < PCR_SEGMENTS)
		{
			s_pcr.plateaus[d[0]] = d[1] < PCR_PLATEAUS ? d[1] : PCR_PLATEAUS;
			s_pcr.cycles[d[0]] = d[2];
		}
		else if (req->dataID == 0x23 && req->size >= 6 && d[0] < PCR_SEGMENTS && d[1] < PCR_PLATEAUS)
		{
			s_pcr.centi[d[0]][d[1]] = (uint16_t)(d[2] << 8 | d[3]);
			s_pcr.seconds[d[0]][d[1]] = (uint16_t)(d[4] << 8 | d[5]);
		}
		else if (req->dataID == 0x24 && s_pcr.config[1] > 0 && s_pcr.plateaus[0] > 0)
		{
			s_pcr.runZone = s_pcr.config[0] == 2 ? 1 : 0;
			s_pcr.status = PCR_IN_PROGRESS;
			s_pcr.ramp = RAMP_RAMPING;
			s_pcr.segment = s_pcr.plateau = 0;
			s_pcr.cycle = 1;
		}
		else if (req->dataID == 0x29 && req->size >= 1)
			s_pcr.hotTopOn = d[0] == 1;
		else if (req->dataID == 0x2A && req->size >= 1)
		{
			if (d[0] == PCR_PAUSE && s_pcr.status == PCR_IN_PROGRESS)
				s_pcr.status = PCR_PAUSE;
			else if (d[0] == 4 && s_pcr.status == PCR_PAUSE)
				s_pcr.status = PCR_IN_PROGRESS;
			else if (d[0] == 5 || d[0] == 6)
			{
				s_pcr.status = PCR_IDLE;
				s_pcr.ramp = RAMP_IDLE;
				if (d[0] == 6)
					memset(s_pcr.plateaus, 0, sizeof s_pcr.plateaus);
			}
		}
		return 0;
	}
	if (req->command != 0x05)
		return 0;
	if (req->dataID == 0x22 && req->size >= 1 && d[0] < PCR_SEGMENTS)
	{
		rsp->size = 3;
		rsp->data[0] = d[0];
		rsp->data[1] = s_pcr.plateaus[d[0]];
		rsp->data[2] = s_pcr.cycles[d[0]];
	}
	else if (req->dataID == 0x23 && req->size >= 2 && d[0] < PCR_SEGMENTS && d[1] < PCR_PLATEAUS)
	{
		rsp->size = 6;
		rsp->data[0] = d[0];
		rsp->data[1] = d[1];
		pcr_put16(rsp->data + 2, s_pcr.centi[d[0]][d[1]] / 100.0);
		rsp->data[4] = (uint8_t)(s_pcr.seconds[d[0]][d[1]] >> 8);
		rsp->data[5] = (uint8_t)s_pcr.seconds[d[0]][d[1]];
	}
	else if (req->dataID == 0x26)
	{
		int zone = s_pcr.status == PCR_IDLE ? (s_pcr.config[0] == 2 ? 1 : 0) : s_pcr.runZone;
		rsp->size = 8;
		rsp->data[0] = (uint8_t)s_pcr.segment;
		rsp->data[1] = (uint8_t)s_pcr.plateau;
		rsp->data[2] = (uint8_t)(zone + 1);
		rsp->data[3] = (uint8_t)s_pcr.cycle;
		pcr_put16(rsp->data + 4, s_pcr.zone[zone]);
		rsp->data[6] = (uint8_t)s_pcr.status;
		rsp->data[7] = (uint8_t)s_pcr.ramp;
	}
	else if (req->dataID == 0x27 || req->dataID == 0x28)
	{
		double value[4] = { s_pcr.zone[0], s_pcr.zone[0], s_pcr.zone[0], s_pcr.zone[0] };
		if (req->dataID == 0x28)
		{
			value[0] = value[1] = s_pcr.zone[1];
			value[2] = s_pcr.hotTop;
			value[3] = PCR_ROOM;
		}
		rsp->size = 8;
		for (int i = 0; i < 4; i++)
			pcr_put16(rsp->data + 2 * i, value[i]);
	}
	return 0;
}
