/*
 * Stand-in for the chiller board (board 0x0A; 001 ChillerModule). It keeps the temperature
 * profile the host writes (DataID 6 = segment count, 7 = a segment's plateau count and cycles,
 * 8 = a plateau's temperature in hundredths of a degC and hold in s, big-endian as sent) and runs
 * it when started (9 or 10): each plateau's temperature is approached at CHILLER_RATE_CENTI per
 * second, then held for its duration; after the last plateau of the last segment the board stops
 * with ramp status COMPLETING. While a profile runs the board reports InProgress and its fan runs;
 * a stop or reset (20: Stop / ResetConfig), a reboot (0xC1, which also clears the profile) or the
 * profile's end leaves it Disabled, and the block drifts back to room temperature at the same rate.
 * GETs: 6/7/8 read the profile back, 12 the running info (segment, plateau, cycle, temperature,
 * status, ramp status), 13 the three peltier thermistors (the block temperature), 17 the fan level.
 * The heat sink (14) stays at room temperature (thermistor_read); the door (16) reads 1 (open)
 * while the file CE_DOORS names lists "chiller", else 0 (closed). Time is the host's monotonic clock. Called with s_lock held.
 */
#define CHILLER_BOARD 0x0A
#define CHILLER_SEGMENTS 8
#define CHILLER_PLATEAUS 4
#define CHILLER_RATE_CENTI 50.0 /* hundredths of a degC per second */
#define CHILLER_STATUS_DISABLED 0 /* ThermalCyclerStatus */
#define CHILLER_STATUS_IN_PROGRESS 2
#define CHILLER_SET_STOP 5
#define CHILLER_SET_RESET_CONFIG 6
#define CHILLER_REBOOT_ID 0xC1 /* MOTOR_DOOR_ACTION_FW_REBOOT */
#define CHILLER_RAMP_IDLE 0 /* RampStatus */
#define CHILLER_RAMP_RAMPING 1
#define CHILLER_RAMP_COMPLETING 4
#define CHILLER_RAMP_PLATEAU 5

typedef struct
{
	uint8_t plateaus, cycles;
	uint16_t temperature[CHILLER_PLATEAUS], duration[CHILLER_PLATEAUS];
} ChillerSegment;

static struct
{
	uint8_t segments, running, segment, plateau, cycle, ramp;
	ChillerSegment profile[CHILLER_SEGMENTS];
	double temperature, heldMs, lastMs;
} s_chiller = { .temperature = ROOM_TEMPERATURE_CENTI };

/* Moves the temperature toward target for at most ms; returns the time the move took. */
static double chiller_move(double target, double ms)
{
	double need = (target > s_chiller.temperature ? target - s_chiller.temperature : s_chiller.temperature - target) * 1000.0 / CHILLER_RATE_CENTI;
	if (need > ms)
	{
		s_chiller.temperature += (target > s_chiller.temperature ? 1 : -1) * ms * CHILLER_RATE_CENTI / 1000.0;
		return ms;
	}
	s_chiller.temperature = target;
	return need;
}

/* Steps to the profile's next plateau (cycles repeat a segment's plateaus); stops after the last. */
static void chiller_next(void)
{
	ChillerSegment *s = &s_chiller.profile[s_chiller.segment];
	s_chiller.heldMs = 0;
	if (++s_chiller.plateau < s->plateaus)
		return;
	s_chiller.plateau = 0;
	if (++s_chiller.cycle < s->cycles)
		return;
	s_chiller.cycle = 0;
	s_chiller.segment++;
}

/* Brings the board up to now: ramps, holds and steps through the profile, or drifts to room. */
static void chiller_update(void)
{
	double now = clock_seconds() * 1000, ms = now - s_chiller.lastMs;
	s_chiller.lastMs = now;
	while (ms > 0)
	{
		if (s_chiller.running && s_chiller.segment >= s_chiller.segments)
		{
			s_chiller.running = 0;
			s_chiller.ramp = CHILLER_RAMP_COMPLETING;
		}
		if (!s_chiller.running)
		{
			chiller_move(ROOM_TEMPERATURE_CENTI, ms);
			return;
		}
		ChillerSegment *s = &s_chiller.profile[s_chiller.segment];
		if (s_chiller.plateau >= s->plateaus)
		{
			chiller_next();
			continue;
		}
		if (s_chiller.temperature != s->temperature[s_chiller.plateau])
		{
			s_chiller.ramp = CHILLER_RAMP_RAMPING;
			ms -= chiller_move(s->temperature[s_chiller.plateau], ms);
			continue;
		}
		s_chiller.ramp = CHILLER_RAMP_PLATEAU;
		double left = s->duration[s_chiller.plateau] * 1000.0 - s_chiller.heldMs;
		if (left > ms)
		{
			s_chiller.heldMs += ms;
			return;
		}
		ms -= left;
		chiller_next();
	}
}

static void chiller_put16(uint8_t *p, unsigned value)
{
	p[0] = (uint8_t)(value >> 8);
	p[1] = (uint8_t)value;
}

static int chiller_model(const Frame *req, Frame *rsp)
{
	if (req->destination != CHILLER_BOARD)
		return 0;
	chiller_update();
	uint8_t seg = req->data[0] < CHILLER_SEGMENTS ? req->data[0] : CHILLER_SEGMENTS - 1;
	uint8_t plateau = req->data[1] < CHILLER_PLATEAUS ? req->data[1] : CHILLER_PLATEAUS - 1;
	ChillerSegment *s = &s_chiller.profile[seg];
	int temperature = (int)(s_chiller.temperature + 0.5);
	if (req->command == 0x04)
	{
		if (req->dataID == 6)
			s_chiller.segments = req->data[0] < CHILLER_SEGMENTS ? req->data[0] : CHILLER_SEGMENTS;
		else if (req->dataID == 7)
		{
			s->plateaus = req->data[1] < CHILLER_PLATEAUS ? req->data[1] : CHILLER_PLATEAUS;
			s->cycles = req->data[2];
		}
		else if (req->dataID == 8)
		{
			s->temperature[plateau] = (uint16_t)((req->data[2] << 8) | req->data[3]);
			s->duration[plateau] = (uint16_t)((req->data[4] << 8) | req->data[5]);
		}
		else if (req->dataID == 9 || req->dataID == 10)
		{
			s_chiller.running = 1;
			s_chiller.segment = s_chiller.plateau = s_chiller.cycle = 0;
			s_chiller.heldMs = 0;
			s_chiller.ramp = CHILLER_RAMP_RAMPING;
		}
		else if ((req->dataID == 20 && (req->data[0] == CHILLER_SET_STOP || req->data[0] == CHILLER_SET_RESET_CONFIG))
			|| req->dataID == CHILLER_REBOOT_ID)
		{
			s_chiller.running = 0;
			s_chiller.ramp = CHILLER_RAMP_IDLE;
			if (req->dataID == CHILLER_REBOOT_ID || req->data[0] == CHILLER_SET_RESET_CONFIG)
			{
				memset(s_chiller.profile, 0, sizeof s_chiller.profile);
				s_chiller.segments = 0;
			}
		}
		return 0;
	}
	/* Other GETs keep the plain answer already formed (heat sink, ...). */
	if (req->command != 0x05 || !(req->dataID == 6 || req->dataID == 7 || req->dataID == 8 || req->dataID == 12
		|| req->dataID == 13 || req->dataID == 16 || req->dataID == 17))
		return 0;
	memset(rsp->data, 0, sizeof rsp->data);
	switch (req->dataID)
	{
	case 6:
		rsp->size = 1;
		rsp->data[0] = s_chiller.segments;
		break;
	case 7:
		rsp->size = 3;
		rsp->data[0] = seg;
		rsp->data[1] = s->plateaus;
		rsp->data[2] = s->cycles;
		break;
	case 8:
		rsp->size = 6;
		rsp->data[0] = seg;
		rsp->data[1] = plateau;
		chiller_put16(rsp->data + 2, s->temperature[plateau]);
		chiller_put16(rsp->data + 4, s->duration[plateau]);
		break;
	case 12:
		rsp->size = 8;
		rsp->data[0] = s_chiller.segment;
		rsp->data[1] = s_chiller.plateau;
		rsp->data[3] = s_chiller.cycle;
		chiller_put16(rsp->data + 4, (unsigned)temperature);
		rsp->data[6] = s_chiller.running ? CHILLER_STATUS_IN_PROGRESS : CHILLER_STATUS_DISABLED;
		rsp->data[7] = s_chiller.ramp;
		break;
	case 13:
		rsp->size = 6;
		for (int i = 0; i < 6; i += 2)
			chiller_put16(rsp->data + i, (unsigned)temperature);
		break;
	case 16:
		rsp->size = 1;
		rsp->data[0] = (doors_open() & CHILLER_DOOR_OPEN) ? 1 : 0;
		break;
	case 17:
		rsp->size = 1;
		rsp->data[0] = s_chiller.running ? 100 : 0;
		break;
	}
	return 0;
}
