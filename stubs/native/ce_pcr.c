/* placeholder */
static int pcr_model(const Frame *req, Frame *rsp)
{
	(void)req;
	(void)rsp;
	return 0;
}
