/* Stand-in for the ERP's COBOL runtime (cblrtsm.dll): its thread tidy-up has nothing to free here. */
void cobthreadtidy(void) {}
