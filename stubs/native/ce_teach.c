/*
 * Stand-in for what auto teaching looks at and touches (001 BarcodeModule AutoTeachDeckState,
 * BuildFormulaUsingCalibrationPlateState, TipEndPixelDetectionState, FindHardStopZ): the vision
 * jobs of the camera/barcode board 0x03 and the hard-stop search of the gantry Z drive 0x07.
 *
 * The deck: every station has a teach mark where the gantry's factory teach points (the EEPROM
 * table of ce_device.c, slots 51-95: X, Y, Z per station) put it, moved by s_deckShift, the shift
 * teaching is there to find; the calibration plate's dots lie on a 10 mm grid (4 x 4, at -1.5 ..
 * 1.5 grid units) around the mark under the camera. The camera rides on the gantry and looks down
 * along the pipette axis: a deck point (u, v) grid units from the camera (gantry position minus
 * point, in steps, over TEACH_UNIT) shows at pixel centre + scale * (u, v) / (1 + G u + H v), the
 * slight tilt of a real camera; a tip on the barrel shows at the image centre.
 * CAM_SETUP (0x21, SET [job]) loads a job (001 CameraJob); CAM_EXECUTE (0x22, SET) runs it on what
 * is under the camera now and keeps its text reply; CAM_GET_RESPONSE_LENGTH (0x25, GET) answers
 * the length (2 bytes, big-endian) and CAM_RESPONSE_EX (0x2C, GET [offset hi, lo]) 8 bytes from the
 * offset, in the reversed order the module turns back. Replies, comma separated: deck mark jobs
 * "TEACH,found,x,y,left x,left y,right x,right y,END" (both readings of the one mark), the plate
 * "PLATE,found,x,y" then "Dn,x,y" for the 16 dots (left two columns, then right two, row by row)
 * and ",END", the tip "TIP,score,x,y" for tip, tip middle and tip end, then ",END". Nothing within
 * TEACH_VIEW units reads not found (zeros), and so does a mark under labware: the labware placed on
 * the deck (CE_DECK_BARCODES, see camera_answer) covers the mark of the station it sits on.
 * Z hard stop (C_WAV_CMD_FIND_MOTOR_HARD_STOP 0x9D, SET): Z drives down to the labware top of the
 * station under it (its teach Z) or else the deck floor (TEACH_FLOOR, its power-up travel), and
 * stops TEACH_SPRING steps short when its current limit (WAVE_ZMotorCurLimit2, 0x99) is below
 * TEACH_PUSH_CURRENT, too weak to press the head's spring; the stop height becomes its position
 * and its travel maximum, as the module reads it back. Called with s_lock held.
 */
#define TEACH_UNIT 6250.0	/* steps per 10 mm grid unit (625 steps per mm in X and Y) */
#define TEACH_VIEW 2.5		/* grid units the camera sees around its centre */
#define TEACH_CENTRE_X 320.0
#define TEACH_CENTRE_Y 240.0
#define TEACH_SCALE 100.0	/* pixels per grid unit */
#define TEACH_TILT_G 0.02
#define TEACH_TILT_H 0.03
#define TEACH_TIP_SCORE 90
#define TEACH_PUSH_CURRENT 510
#define TEACH_SPRING 500
#define TEACH_REACH 3000	/* steps from a station's point that are still on its labware */
#define TEACH_FLOOR 40000	/* Z steps down to the deck floor */
static const int32_t s_deckShift[2] = { 150, -100 };

/* Each station's first teach slot and the barcode stations (001 BarcodeStationEnum) on it. */
static const struct { uint16_t slot; uint8_t first, last; } s_teachCover[] = {
	{ 51, 15, 16 }, { 54, 1, 1 }, { 57, 20, 20 }, { 60, 21, 26 }, { 63, 11, 11 }, { 66, 12, 12 },
	{ 69, 13, 13 }, { 72, 14, 14 }, { 75, 10, 10 }, { 78, 17, 17 }, { 81, 18, 18 }, { 93, 2, 9 }
};

static uint8_t s_teachJob;
static char s_teachReply[512];

static int32_t teach_factory(uint16_t slot)
{
	for (size_t i = 0; i < sizeof s_gantryFactory / sizeof s_gantryFactory[0]; i++)
		if (s_gantryFactory[i].slot == slot)
			return s_gantryFactory[i].value;
	return 0;
}

/* The first slot (X) of the station nearest the gantry, within reach, or 0. */
static uint16_t teach_station(double reach)
{
	uint16_t best = 0;
	double bestSquare = reach * reach;
	for (uint16_t slot = 51; slot <= 93; slot += 3)
	{
		double dx = s_gantryPosition[0] - (teach_factory(slot) + s_deckShift[0]);
		double dy = s_gantryPosition[1] - (teach_factory(slot + 1) + s_deckShift[1]);
		if (dx * dx + dy * dy < bestSquare)
		{
			bestSquare = dx * dx + dy * dy;
			best = slot;
		}
	}
	return best;
}

/* Appends ",x,y" of the pixel where a point (u, v) grid units from the camera shows, or ",0,0"
 * when nothing is seen. */
static void teach_pixel(double u, double v, int seen)
{
	double w = 1 + TEACH_TILT_G * u + TEACH_TILT_H * v;
	size_t n = strlen(s_teachReply);
	if (seen)
		snprintf(s_teachReply + n, sizeof s_teachReply - n, ",%.1f,%.1f", TEACH_CENTRE_X + TEACH_SCALE * u / w, TEACH_CENTRE_Y + TEACH_SCALE * v / w);
	else
		snprintf(s_teachReply + n, sizeof s_teachReply - n, ",0,0");
}

static int teach_covered(uint16_t slot)
{
	deck_load();
	for (size_t i = 0; i < sizeof s_teachCover / sizeof s_teachCover[0]; i++)
		if (s_teachCover[i].slot == slot)
			for (int b = s_teachCover[i].first; b <= s_teachCover[i].last; b++)
				if (s_deckBarcode[b][0])
					return 1;
	return 0;
}

static void teach_run_job(void)
{
	uint16_t slot = teach_station(TEACH_VIEW * TEACH_UNIT);
	double u = slot ? (s_gantryPosition[0] - teach_factory(slot) - s_deckShift[0]) / TEACH_UNIT : 0;
	double v = slot ? (s_gantryPosition[1] - teach_factory(slot + 1) - s_deckShift[1]) / TEACH_UNIT : 0;
	if (s_teachJob == 0xA2)
	{
		snprintf(s_teachReply, sizeof s_teachReply, "TIP");
		for (int i = 0; i < 3; i++)
		{
			size_t n = strlen(s_teachReply);
			snprintf(s_teachReply + n, sizeof s_teachReply - n, ",%d,%d,%d", TEACH_TIP_SCORE, (int)TEACH_CENTRE_X, (int)TEACH_CENTRE_Y);
		}
	}
	else if (s_teachJob >= 0xA1)
	{
		snprintf(s_teachReply, sizeof s_teachReply, "PLATE,%s", slot ? "true" : "false");
		teach_pixel(u, v, slot != 0);
		for (int i = 0; i < 16; i++)
		{
			size_t n = strlen(s_teachReply);
			snprintf(s_teachReply + n, sizeof s_teachReply - n, ",D%d", i + 1);
			teach_pixel(u - 1.5 + (i % 2) + (i / 8) * 2, v - 1.5 + (i % 8) / 2, slot != 0);
		}
	}
	else
	{
		int seen = slot && !teach_covered(slot);
		snprintf(s_teachReply, sizeof s_teachReply, "TEACH,%s", seen ? "true" : "false");
		for (int i = 0; i < 3; i++)
			teach_pixel(u, v, seen);
	}
	strncat(s_teachReply, ",END", sizeof s_teachReply - strlen(s_teachReply) - 1);
}

static void teach_hard_stop(void)
{
	SetValue *limit = &s_setValues[0x07][0x99];
	int32_t current = limit->valid ? be32_get(limit->data) : TEACH_PUSH_CURRENT;
	uint16_t slot = teach_station(TEACH_REACH);
	int32_t stop = slot && teach_factory(slot + 2) > 0 ? teach_factory(slot + 2) : TEACH_FLOOR;
	if (current < TEACH_PUSH_CURRENT)
		stop -= TEACH_SPRING;
	s_gantryPosition[2] = stop;
	s_gantryMax[2] = stop;
}

static int teach_model(const Frame *req, Frame *rsp)
{
	if (req->destination == 0x07 && req->command == 0x04 && req->dataID == 0x9D)
		teach_hard_stop();
	if (req->destination != CAMERA_BOARD)
		return 0;
	if (req->command == 0x04 && req->dataID == 0x21 && req->size >= 1)
		s_teachJob = req->data[0];
	else if (req->command == 0x04 && req->dataID == 0x22)
		teach_run_job();
	else if (req->command == 0x05 && req->dataID == 0x25)
	{
		rsp->size = 2;
		rsp->data[0] = (uint8_t)(strlen(s_teachReply) >> 8);
		rsp->data[1] = (uint8_t)strlen(s_teachReply);
	}
	else if (req->command == 0x05 && req->dataID == 0x2C && req->size >= 2)
	{
		size_t offset = (size_t)(req->data[0] << 8 | req->data[1]);
		rsp->size = 8;
		memset(rsp->data, 0, 8);
		for (size_t i = 0; i < 8 && offset + i < strlen(s_teachReply); i++)
			rsp->data[7 - i] = (uint8_t)s_teachReply[offset + i];
	}
	return 0;
}
