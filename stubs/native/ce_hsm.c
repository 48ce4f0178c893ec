/*
 * Stand-in for the heater/shaker/magnet boards (001 HeaterShakerMagnetModule; big-endian numbers
 * both ways, as the module sends them and reads them):
 * - Heater 0x0D: the last plateau written (PlateauTemperatureDuration 0x23: segment, plateau,
 *   temperature in hundredths, duration in s) is run by InstructionStart (0x24/0x2C) until its
 *   duration has passed at temperature or a HeaterStatus (0x2A) Stop/ResetConfig. The block moves
 *   toward the set-point (the room while not running) at a fixed rate; its thermistors (0x27/0x28)
 *   read it, CurrentlyRunningInfo (0x26) answers it with the status (Idle/InProgress) and the ramp
 *   (Idle, Ramping, PIDRegion once at the set-point).
 * - Shaker 0x0E: an encoder position (GET 0x31) set by Goto (0x09) and Homing (0x10) that counts
 *   on while it runs at the commanded speed (RunAtSpeed 0x16, RunAndStopAfterSpecifiedTiming 0x17,
 *   until Stop 0x12), at the encoder counts per revolution that tuning 0xD9 reads.
 * - Magnet Z 0x0F and X 0x2F: a position (tuning 0x4E) set by Goto (0x09), Homing (0x10) and
 *   GotoPositionZero (0x0D).
 * Called with s_lock held.
 */
#define HSM_HEATER 0x0D
#define HSM_SHAKER 0x0E
#define HSM_RATE_CENTI_PER_S 100.0	/* the block heats and cools 1 degC a second */

static struct
{
	double last, temperature, setPoint, held, duration;
	int running;
} s_heater = { 0, ROOM_TEMPERATURE_CENTI, ROOM_TEMPERATURE_CENTI, 0, 0, 0 };

static struct
{
	double start, end;
	int32_t position, speed, countsPerRev;
} s_shaker = { 0, 0, 0, 0, 2000 };

static int32_t s_magnetPosition[2];

/* Moves the block toward its target for the time passed; a run ends once held its duration. */
static void heater_update(void)
{
	double now = clock_seconds(), dt = s_heater.last > 0 ? now - s_heater.last : 0;
	double target = s_heater.running ? s_heater.setPoint : ROOM_TEMPERATURE_CENTI;
	double gap = target - s_heater.temperature, step = HSM_RATE_CENTI_PER_S * dt;
	s_heater.last = now;
	if (gap <= step && -gap <= step)
	{
		s_heater.temperature = target;
		s_heater.held += dt - (gap < 0 ? -gap : gap) / HSM_RATE_CENTI_PER_S;
	}
	else
		s_heater.temperature += gap > 0 ? step : -step;
	if (s_heater.running && s_heater.held >= s_heater.duration)
		s_heater.running = 0;
}

/* The shaker's encoder position now: the position at the start plus the run so far. */
static int32_t shaker_position(void)
{
	double now = clock_seconds();
	if (s_shaker.speed == 0)
		return s_shaker.position;
	if (s_shaker.end > 0 && now > s_shaker.end)
		now = s_shaker.end;
	return s_shaker.position + (int32_t)((double)s_shaker.speed * s_shaker.countsPerRev * (now - s_shaker.start) / 60.0);
}

static int hsm_model(const Frame *req, Frame *rsp)
{
	uint8_t board = req->destination, id = req->dataID;
	int set = req->command == 0x04, get = req->command == 0x05;
	if (board == HSM_HEATER)
	{
		heater_update();
		if (set && id == 0x23 && req->size >= 6)
		{
			s_heater.setPoint = (req->data[2] << 8) | req->data[3];
			s_heater.duration = (req->data[4] << 8) | req->data[5];
		}
		else if (set && (id == 0x24 || id == 0x2C))
		{
			s_heater.running = 1;
			s_heater.held = 0;
		}
		else if (set && id == 0x2A && (req->data[0] == 5 || req->data[0] == 6))
			s_heater.running = 0;
		else if (get && (id == 0x27 || id == 0x28 || id == 0x26))
		{
			int centi = (int)(s_heater.temperature + 0.5);
			rsp->size = 8;
			for (int i = 0; i < 8; i += 2)
			{
				rsp->data[i] = (uint8_t)(centi >> 8);
				rsp->data[i + 1] = (uint8_t)(centi & 0xFF);
			}
			if (id == 0x26)
			{
				memset(rsp->data, 0, 4);
				rsp->data[6] = s_heater.running ? 2 : 1;
				rsp->data[7] = !s_heater.running ? 0 : s_heater.temperature == s_heater.setPoint ? 3 : 1;
			}
		}
	}
	else if (board == HSM_SHAKER)
	{
		if (set && (id == 0x09 || id == 0x10 || id == 0x12 || id == 0x16 || id == 0x17))
		{
			s_shaker.position = id == 0x09 ? be32_get(req->data) : id == 0x10 ? 0 : shaker_position();
			s_shaker.speed = (id == 0x16 || id == 0x17) ? be32_get(req->data + 1) * (req->data[0] ? -1 : 1) : 0;
			s_shaker.start = clock_seconds();
			s_shaker.end = id == 0x17 ? s_shaker.start + ((req->data[5] << 16) | (req->data[6] << 8) | req->data[7]) / 1000.0 : 0;
		}
		else if (set && id == 0xD9 && req->size >= 4)
			s_shaker.countsPerRev = be32_get(req->data);
		else if (get && id == 0x31)
			reply32(rsp, shaker_position());
		else if (get && id == 0xD9)
			reply32(rsp, s_shaker.countsPerRev);
	}
	else if (board == 0x0F || board == 0x2F)
	{
		int32_t *position = &s_magnetPosition[board == 0x2F];
		if (set && id == 0x09 && req->size >= 4)
			*position = be32_get(req->data);
		else if (set && (id == 0x10 || id == 0x0D))
			*position = 0;
		else if (get && id == 0x4E)
			reply32(rsp, *position);
	}
	return 0;
}
