/* placeholder */
static int chiller_model(const Frame *req, Frame *rsp)
{
	(void)req;
	(void)rsp;
	return 0;
}
